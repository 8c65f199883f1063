/*
 * Declares an obsolete class with no state or behavior; its only member is a public parameterless
 * constructor.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;

namespace ZenvaFen.Security.SAML
{
    [Obsolete("Marked as Obsolete during .NET Core upgrade")]
    public class CertificateExtractor
    {
        public CertificateExtractor() { }
    }
}
