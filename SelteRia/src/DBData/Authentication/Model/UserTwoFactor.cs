using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Authentication.Model
{
    /// <summary>
    /// A users 2FA record
    /// </summary>
    public class UserTwoFactor
    {
        /// <summary>
        /// Composite key with Type, so a user has at most one record per two-factor method.
        /// </summary>
        [Key]
        public long UserID { get; set; }


        /// <summary>
        /// Part of the key; changing a user's method means a new row.
        /// </summary>
        [Key]
        public TwoFactorTypes Type { get; set; }


        /// <summary>
        /// Holds the code sent to the user, a shared secret for an authenticator or the unique ID for FIDO2
        /// </summary>
        public string? Secret { get; set; }


        /// <summary>
        /// The expiry of the record
        /// </summary>
        public DateTime? ValidTo { get; set; }


        /// <summary>
        /// Whether this is the initial creation
        /// </summary>
        public bool Initial { get; set; }


        [ForeignKey("UserID")]
        [InverseProperty("UserTwoFactor")]
        public virtual User User { get; set; }


        /// <summary>
        /// Serialised as names in JSON, but numeric positions may still be stored in the database,
        /// so new values belong at the end.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum TwoFactorTypes
        {
            /// <summary>
            /// None is the first value, so it is the default for an unset Type.
            /// </summary>
            None,
            Email,
            SMS,
            Authenticator
        }
    }
}
