/*
 * Loads an identity provider's SAML metadata from a URL and picks one signing certificate from it.
 * ReadFederationSettings reads the descriptor, keeps the certificates whose subject name matches
 * the first listed one, and takes the one with the latest expiry. Both results come back in a
 * FederationDetails holder.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;

namespace ZenvaFen.Security.SAML
{
    public static class Federation
    {
        public static FederationDetails ReadFederationSettings(string metadataEndpoint)
        {
            FederationDetails details = new FederationDetails();
            EntityDescriptor metadata = new EntityDescriptor();
            metadata.ReadIdPSsoDescriptorFromUrl(new Uri(metadataEndpoint));

            // If the metadata has no IdP SSO descriptor, the returned details keep a null
            // Certificate and null Metadata.
            if (metadata.IdPSsoDescriptor != null)
            {
                // First throws when no signing certificates are listed. Example: two certificates
                // with the same subject that expire in different years yield the later one.
                var firstCert = metadata.IdPSsoDescriptor.SigningCertificates.First();
                details.Certificate = metadata.IdPSsoDescriptor.SigningCertificates
                                                .Where(item => item.SubjectName.Name == firstCert.SubjectName.Name)
                                                .OrderByDescending(item => item.NotAfter)
                                                .First();                
                details.Metadata = metadata;
            }

            return details;
        }

        public class FederationDetails
        {
            public X509Certificate2 Certificate { get; set; }
            public EntityDescriptor Metadata { get; set; }             
        }
    }
}
