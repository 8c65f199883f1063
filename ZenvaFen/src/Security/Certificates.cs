using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;


namespace ZenvaFen.Security
{
    public class Certificates
    {
        /// <summary>
        /// The result is signed by caPrivateKey, not by its own key. issuerName is the issuer DN
        /// and, when no key is given, also the subject of the new CA.
        /// </summary>
        public static X509Certificate2 GenerateSelfSignedCertificate(string subjectName, string issuerName, AsymmetricKeyParameter caPrivateKey = null)
        {
            // Only the CA key comes back, through ref; the CA certificate itself is discarded
            // here.
            if (caPrivateKey == null) GenerateCACertificate(issuerName, ref caPrivateKey);

            var random = new SecureRandom();

            var certificateGenerator = new X509V3CertificateGenerator();
            // The serial is random in 1..Int64.MaxValue, so it is always positive and fits in
            // eight bytes.
            var serialNumber = BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), random);
            certificateGenerator.SetSerialNumber(serialNumber);

            const string signatureAlgorithm = "SHA256WithRSA";
            var signatureFactory = new Asn1SignatureFactory(signatureAlgorithm, caPrivateKey, random);

            //Subject Public Key
            AsymmetricCipherKeyPair subjectKeyPair;
            //Bouncy Castle uses X509Name instead of X500DistinguishedName
            var subjectDN = new X509Name(subjectName);
            var issuerDN = new X509Name(issuerName);

            certificateGenerator.SetIssuerDN(issuerDN);
            certificateGenerator.SetSubjectDN(subjectDN);

            //Bouncy Caste uses DateTime instead of DateTimeOffset
            var notBefore = DateTime.UtcNow.Date;
            // A call at 15:40 UTC gives notBefore at 00:00 UTC that day and notAfter at 00:00 on
            // the same day two years on.
            var notAfter = notBefore.AddYears(2);
            certificateGenerator.SetNotBefore(notBefore);
            certificateGenerator.SetNotAfter(notAfter);

            // Each call makes a new 2048-bit subject key pair, separate from the CA key.
            var keyGenerationParameters = new KeyGenerationParameters(random, 2048);
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(keyGenerationParameters);
            subjectKeyPair = keyPairGenerator.GenerateKeyPair();

            certificateGenerator.SetPublicKey(subjectKeyPair.Public);

            var certificate = certificateGenerator.Generate(signatureFactory);

            //Certificate with private key
            //1. Generate RSA parameters from private key
            //2. Create the cer instance
            var keyInfo = PrivateKeyInfoFactory.CreatePrivateKeyInfo(subjectKeyPair.Private);
            // This object holds only the public certificate; the private key is attached on
            // return.
            var partialCert = new X509Certificate2(certificate.GetEncoded());

            // The inner octets of the PKCS#8 wrapper are the PKCS#1 RSAPrivateKey sequence,
            // holding the modulus, exponents, primes and CRT values.
            var sqT = (Asn1Sequence)Asn1Object.FromByteArray(keyInfo.PrivateKeyData.GetOctets());
            var rsaParams = RsaPrivateKeyStructure.GetInstance(sqT);
            var sRsaKey = new RsaPrivateCrtKeyParameters(rsaParams.Modulus, rsaParams.PublicExponent, rsaParams.PrivateExponent, rsaParams.Prime1, rsaParams.Prime2, rsaParams.Exponent1, rsaParams.Exponent2, rsaParams.Coefficient);

            // CopyWithPrivateKey returns a new object bound to the key, and throws if the key does
            // not match the certificate's public key.
            return partialCert.CopyWithPrivateKey((System.Security.Cryptography.RSA)ToDotNetKey(sRsaKey));
        }

        /// <summary>
        /// Maps the CRT fields onto RSAParameters: Exponent is the public exponent, D is the
        /// private one and InverseQ is QInv. ToByteArrayUnsigned gives big-endian bytes without a
        /// sign byte, which is the form RSAParameters expects.
        /// </summary>
        public static System.Security.Cryptography.AsymmetricAlgorithm ToDotNetKey(RsaPrivateCrtKeyParameters privateKey)
        {
            var rsaProvider = new System.Security.Cryptography.RSACryptoServiceProvider();

            var rsaParameters = new System.Security.Cryptography.RSAParameters
            {
                Modulus = privateKey.Modulus.ToByteArrayUnsigned(),
                P = privateKey.P.ToByteArrayUnsigned(),
                Q = privateKey.Q.ToByteArrayUnsigned(),
                DP = privateKey.DP.ToByteArrayUnsigned(),
                DQ = privateKey.DQ.ToByteArrayUnsigned(),
                InverseQ = privateKey.QInv.ToByteArrayUnsigned(),
                D = privateKey.Exponent.ToByteArrayUnsigned(),
                Exponent = privateKey.PublicExponent.ToByteArrayUnsigned()
            };

            rsaProvider.ImportParameters(rsaParameters);

            return rsaProvider;
        }

        /// <summary>
        /// Self-signed: issuer and subject are the same name, and the new key signs its own
        /// certificate, with the same serial, validity and key-size rules as above. The key goes
        /// out through CaPrivateKey, which is assigned last, so a failure leaves the caller's
        /// variable unchanged.
        /// </summary>
        private static X509Certificate2 GenerateCACertificate(string subjectName, ref AsymmetricKeyParameter CaPrivateKey)
        {
            var random = new SecureRandom();

            var certificateGenerator = new X509V3CertificateGenerator();
            var serialNumber = BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), random);
            certificateGenerator.SetSerialNumber(serialNumber);

            const string signatureAlgorithm = "SHA256WithRSA";

            //Bouncy Castle uses X509Name instead of X500DistinguishedName
            var subjectDN = new X509Name(subjectName);
            var issuerDN = subjectDN;

            certificateGenerator.SetIssuerDN(issuerDN);
            certificateGenerator.SetSubjectDN(subjectDN);

            //Bouncy Caste uses DateTime instead of DateTimeOffset
            var notBefore = DateTime.UtcNow.Date;
            var notAfter = notBefore.AddYears(2);
            certificateGenerator.SetNotBefore(notBefore);
            certificateGenerator.SetNotAfter(notAfter);

            var keyGenerationParameters = new KeyGenerationParameters(random, 2048);
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(keyGenerationParameters);
            var subjectKeyPair = keyPairGenerator.GenerateKeyPair();

            certificateGenerator.SetPublicKey(subjectKeyPair.Public);

            //Self-signed issuer certificate
            var signatureFactory = new Asn1SignatureFactory(signatureAlgorithm, subjectKeyPair.Private, random);

            var certificate = certificateGenerator.Generate(signatureFactory);
            
            var result = new X509Certificate2(certificate.GetEncoded());

            CaPrivateKey = subjectKeyPair.Private;

            return result;
        }

        public static byte[] GetCertificateBytes(X509Certificate2 certificate)
        {
            // Exports PKCS#12 with no password.
            return certificate.Export(X509ContentType.Pfx);
        }

        public static string GetCertificateFingerprint(X509Certificate2 certificate)
        {
            // GetCertHash returns the SHA-1 hash. BitConverter writes uppercase pairs joined by
            // dashes, so bytes 0x0A, 0xFF become 0A-FF and then 0AFF.
            return BitConverter.ToString(certificate.GetCertHash()).Replace("-", "").ToUpper();
        }

        public static string GetLongCertificateFingerprint(X509Certificate2 certificate)
        {
            // Keeps the dashes, giving 59 characters for a 20-byte hash instead of 40.
            return BitConverter.ToString(certificate.GetCertHash()).ToUpper();
        }

        public static X509Certificate2 LoadCertificate(string certData)
        {
            // Expects base64 certificate bytes; bad base64 throws FormatException.
            return LoadCertificate(Convert.FromBase64String(certData));
        }

        public static X509Certificate2 LoadCertificate(byte[] certData)
        {
            // With a null password, protected PFX data fails to load. MachineKeySet keeps any
            // private key in the machine store, and Exportable lets it be exported again.
            return new X509Certificate2(certData, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
        }
    }
}
