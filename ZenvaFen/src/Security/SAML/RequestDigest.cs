/*
 * Holds five settable string properties named for SAML request fields: ID, issuer, response path,
 * NameID and NameID format.
 */
using System.Security.Cryptography.X509Certificates;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.Schemas;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;

namespace ZenvaFen.Security.SAML
{
    public class RequestDigest
    {
        public string ID { get; set; }
 	    public string Issuer { get; set; }
        public string ResponsePath { get; set; }
 	    public string NameIDFormat { get; set; }
        public string NameID { get; set; }
    }
}
