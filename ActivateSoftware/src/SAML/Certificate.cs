/*
 * Static helpers for X509 certificates: loading one from base64 text or raw bytes, exporting it as
 * PFX, turning its hash into hex fingerprints and adding it to a Windows certificate store.
 * Certificates loaded here keep their key in the machine key set and are marked exportable.
 * GetCertificateBytes depends on that when the certificate carries a private key.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ActivateSoftware.Logger;
using Microsoft.Extensions.Logging;

namespace ActivateSoftware.SAML
{
    public class Certificate
    {
        [Obsolete("Self signed certificates no longer used in Core Platform")]
        public static X509Certificate2 GenerateSelfSignedCertificate(string subjectName, string issuerName)
        {
            return GenerateSelfSignedCertificate(subjectName, issuerName, null, 2048);
        }

        [Obsolete("Self signed certificates no longer used in Core Platform")]
		public static X509Certificate2 GenerateSelfSignedCertificate(string subjectName, string issuerName, object issuerPrivKey, int keyStrength)
        {
            return null;
        }

		[Obsolete("Self signed certificates no longer used in Core Platform")]
		public static object GenerateCACertificate(string subjectName, int keyStrength = 2048,bool addToStore = false)
		{
            return null;
        }

		/// <summary>
		/// Opens the given store read-write, adds the certificate and returns true. Any exception
		/// is logged by message and gives false instead of propagating.
		/// </summary>
		public static bool AddCertToStore(X509Certificate2 cert, StoreName st, StoreLocation sl)
        {
            bool bRet = false;

            try
            {
                X509Store store = new X509Store(st, sl);
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);

                store.Close();
                bRet = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message, LogLevel.Error);
            }

            return bRet;
        }

        /// <summary>
        /// GetCertHash returns the SHA-1 hash bytes. BitConverter joins them as, for example,
        /// "AB-0C-..." and removing the dashes gives "AB0C...", 40 hex characters in all.
        /// </summary>
        public static string GetCertificateFingerprint(X509Certificate2 certificate)
        {
            return BitConverter.ToString(certificate.GetCertHash()).Replace("-", "").ToUpper();
        }

        /// <summary>
        /// Same hash as GetCertificateFingerprint, but the dashes are kept: bytes AB and 0C give
        /// "AB-0C".
        /// </summary>
        public static string GetLongCertificateFingerprint(X509Certificate2 certificate)
        {
            return BitConverter.ToString(certificate.GetCertHash()).ToUpper();
        }

        public static byte[] GetCertificateBytes(X509Certificate2 certificate)
        {
            return certificate.Export(X509ContentType.Pfx);
        }

        /// <summary>
        /// Throws FormatException when certData is not valid base64.
        /// </summary>
        public static X509Certificate2 LoadCertificate(string certData)
        {
            return LoadCertificate(Convert.FromBase64String(certData));
        }

        public static X509Certificate2 LoadCertificate(byte[] certData)
        {
            // A null password loads data that has no password. MachineKeySet puts any private key
            // in the machine store, and Exportable lets GetCertificateBytes export it later.
            return new X509Certificate2(certData, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
        }
    }
}
