using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;

namespace SelteRia.DBData.Authentication.Model
{
    /// <summary>
    /// Model for storing a SAML 2.0 SSO configuration for a school
    /// </summary>
    public class SAMLIdentityProvider
    {
        /// <summary>
        /// Key marks ProviderID as the primary key; it is placed above the summary, so the summary
        /// may not attach to the property in generated docs.
        /// </summary>
        [Key]
        /// <summary>
        /// The unique identifier 
        /// </summary>
        public long ProviderID { get; set; }


        /// <summary>
        /// The school the provider belongs too
        /// </summary>
        public int SchoolID { get; set; }


        /// <summary>
        /// The URL to perform login against
        /// </summary>
        public string Login { get; set; }


        /// <summary>
        /// The URL used to perform logout (OPTIONAL) 
        /// </summary>
        public string Logout { get; set; }


        /// <summary>
        /// The SHA-256 fingerprint used to validate the SAML response issuer
        /// </summary>
        public string? Fingerprint { get; set; }


        /// <summary>
        /// Value which DBData should be matched on when reading the SAML response
        /// </summary>
        public MatchTypes MatchOn { get; set; }


        /// <summary>
        /// Available options for the users details
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum MatchTypes
        {
            /// <summary>
            /// Match DBData with email address
            /// </summary>
            EmailAddress,
            /// <summary>
            /// Match DBData with username
            /// </summary>
            Username,
            /// <summary>
            /// Match DBData with a custom attribute
            /// </summary>
            CustomValue
        }
    }
}
