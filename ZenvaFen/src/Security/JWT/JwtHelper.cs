/*
 * Reads an incoming JWT authentication request and signs the JWT response sent back.
 * ProcessAuthRequest parses the token, enforces age and, optionally, destination and response-URL
 * rules, and reduces it to a RequestDigest. GetAuthReponse builds an RS256 token from that digest
 * and a ResponseDigest, adding the session id and an encryption key derived from the userId
 * attribute, and signs it with the certificate's RSA private key. The base64 overload only loads
 * the certificate and delegates.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Collections.Generic;
using ZenvaFen.Security.SAML;
using ZenvaFen.Security.SAML.Schemas;
using ZenvaFen.Extensions;

namespace ZenvaFen.Security.JWT
{
    public class JwtHelper
    {
        public static RequestDigest ProcessAuthRequest(string jwtRequest, string expectedResponseUrl, string expectedLoginUrl, bool enforceStrictPaths)
        {
            JsonWebToken jwt = new JsonWebToken(jwtRequest);
            // issued is parsed as a date and compared in UTC minutes: issued 12:00 and now 12:11
            // gives 11 minutes and is rejected, while exactly 10 minutes still passes.
            if (DateTime.Now.ToUniversalTime().Subtract(DateTime.Parse(jwt.Payload["issued"].ToString())).TotalMinutes > 10)
                throw new Exception("The Timetable Datastore requires authetication request to be no older than 10 minutes");
            // The dest claim only has to occur somewhere inside the expected login URL, compared
            // case-insensitively, rather than match it exactly.
            if (enforceStrictPaths && !expectedLoginUrl.ToLower().Contains(jwt.Payload["dest"].ToString().ToLower()))
                throw new Exception("The Destination in the passed authentication request is invalid");
            // The response URL loses its query string and must then equal the expected URL,
            // ignoring case; with enforceStrictPaths false, neither path check runs.
            if (enforceStrictPaths && String.Compare(jwt.Payload["resp"].ToString().StripQuerystring(), expectedResponseUrl, true) != 0)
                throw new Exception("The AssertionConsumerServiceURL for this authentication request is invalid");

            // The id, issuer, nameid and resp claims must all be present, or reading them throws.
            return new RequestDigest() { ID = jwt.Payload["id"].ToString(), Issuer = jwt.Payload["issuer"].ToString(), NameIDFormat = jwt.Payload["nameid"].ToString(), ResponsePath = jwt.Payload["resp"].ToString() };
        }

        public static string GetAuthReponse(string issuer, RequestDigest requestData, ResponseDigest responseData, string sessionId, string base64SigningCertificate)
        {
            return GetAuthReponse(issuer, requestData, responseData, sessionId, Certificates.LoadCertificate(base64SigningCertificate));
        }

        public static string GetAuthReponse(string issuer, RequestDigest requestData, ResponseDigest responseData, string sessionId, X509Certificate2 signingCertificate)
        {
            DateTime now = DateTime.Now.ToUniversalTime();

            string rawHeaders = JsonConvert.SerializeObject(new { typ = "JWT", alg = "RS256" });

            var payloadData = new Dictionary<string, object>
            {
                ["ID"] = Guid.NewGuid().ToString(),
                ["respTo"] = requestData.ID,
                ["issued"] = now,
                ["issuer"] = issuer.Trim().ToLower(),
                ["dest"] = requestData.ResponsePath,
                ["status"] = "Success"
            };
            // Attribute names are lowercased and added with Add, which throws on duplicates, so an
            // attribute named "Issuer" collides with the existing "issuer" key; "ID" is uppercase
            // and so does not clash with an "id" attribute.
            foreach(var attr in responseData.Attributes){
                payloadData.Add(attr.Name.ToLower(), attr.Value);
            }
            payloadData.Add("tdssessionid", sessionId.ToUpper());
            // Requires an attribute named exactly "userId" with a value that parses as a long;
            // without it First throws, and a non-numeric value makes Parse throw.
            payloadData.Add("encryptionkey", UtilityMethods.GetEncryptionUserHash(long.Parse(responseData.Attributes.First(a => a.Name == "userId").Value)));

            string rawPayload = JsonConvert.SerializeObject(payloadData);

            string requestToken = rawHeaders.Base64Encode() + "." + rawPayload.Base64Encode();

            string signature = "";
            // The certificate must hold an RSA private key; the key is disposed once the SHA-256
            // PKCS#1 signature over the UTF-8 header.payload text is made.
            using (RSA rsa = signingCertificate.GetRSAPrivateKey())
            {
                signature = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(requestToken), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }

            return requestToken + "." + signature;

        }
    }

}
