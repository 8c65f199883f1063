/*
 * Parses a compact JWT into its JSON header, JSON payload and raw signature bytes, and checks
 * RS256 tokens against an RSA public key given as base64url modulus and exponent. The constructor
 * keeps the original encoded segments because Verify must hash exactly those bytes; re-serialising
 * the parsed JSON could change them and make a good signature fail. Verify checks the algorithm
 * first, then the signature, then the exp and optional nbf times. ToString gives back the token
 * exactly as it was received.
 */
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Security.Cryptography;
using System.Text;

namespace ZenvaFen.Security.JWT
{
    public class JsonWebToken
    {
        private readonly string rawHeader;
        private readonly string rawPayload;
        private readonly string rawSignature;
        private readonly string rawToken;

        public JObject Header { get; }
        public JObject Payload { get; }
        public byte[] Signature { get; }

        public JsonWebToken(string token)
        {
            rawToken = token;
            // The token needs at least three dot-separated parts, or the index access throws; any
            // parts after the third are ignored, and a header or payload that is not valid JSON
            // makes JObject.Parse throw.
            string[] parts = token.Split('.');
            rawHeader = parts[0];
            string headerJson = Base64UrlEncoder.Decode(rawHeader);
            Header = JObject.Parse(headerJson);
            rawPayload = parts[1];
            string payloadJson = Base64UrlEncoder.Decode(rawPayload);
            Payload = JObject.Parse(payloadJson);
            rawSignature = parts[2];
            Signature = Base64UrlEncoder.DecodeBytes(rawSignature);
        }

        public void Verify(string modulus, string exponent)
        {
            if (Header["alg"].ToString() != "RS256") { 
                throw new NotSupportedException("Unsupported signing algorithm: \"" + Header["alg"].ToString() + "\"");
            }
            var rsaParameters = new RSAParameters
            {
                Modulus = Base64UrlEncoder.DecodeBytes(modulus),
                Exponent = Base64UrlEncoder.DecodeBytes(exponent)
            };

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(rsaParameters);

            SHA256 sha256 = SHA256.Create();
            // The signing input is the two base64url segments joined by a dot, hashed with SHA-256
            // and checked as a PKCS#1 v1.5 signature.
            byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawHeader + "." + rawPayload));

            RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsa);
            rsaDeformatter.SetHashAlgorithm("SHA256");
            if (!rsaDeformatter.VerifySignature(hash, Signature))
                throw new Exception("Invalid signature");
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // exp is required and is in Unix seconds; the comparison is strict, so exp 1700000000
            // still passes at that second and fails at 1700000001, while nbf is checked only when
            // present.
            if (long.Parse(Payload["exp"].ToString()) < now)
                throw new Exception("Token is expired");
            if (Payload["nbf"] != null && long.Parse(Payload["nbf"].ToString()) > now)
                throw new Exception("Token is not yet active");
        }

        public override string ToString()
        {
            return rawToken;
        }
    }
}
