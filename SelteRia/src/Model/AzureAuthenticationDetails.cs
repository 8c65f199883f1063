/*
 * Carries an authorization code together with its redirect URI and scope as a three-member
 * serializable contract.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model
{
    [DataContract]
    public class AzureAuthenticationDetails
    {
        [DataMember]
        public string AuthCode { set; get; }

        [DataMember]
        public string RedirectUri { set; get; }

        [DataMember]
        public string Scope { set; get; }

        public AzureAuthenticationDetails()
        {
            
        }
    }
}
