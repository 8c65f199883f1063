/*
 * Handles the OpenID Connect sign-in against a tenant's published configuration.
 * ProcessOpenIDIID_Token reads the tenant from the token, loads that tenant's signing keys (kept
 * in a per-tenant cache for one day), verifies the token with the key matching its kid, and then
 * checks issuer, nonce and audience. GetUserInfo and GetGraphUserInfo each fetch the
 * configuration, redeem the authorization code through GetAccessToken, and call a user endpoint
 * with the bearer token. GetAccessToken turns an error reply into an exception whose text comes
 * from BuildCustomError and GetPropertyByName. The client id and secret come from the
 * ADAPPClientId and ADAPPClientSecret settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ZenvaFen.Security.JWT;
using ZenvaFen.Settings;

namespace ZenvaFen.Security.OpenID
{
    public class OpenIDHelper
    {
        public const string GRAPHAPIBASEURL = "https://graph.microsoft.com/v1.0/";
        /// <summary>
        /// The "common" path segment is replaced by a tenant id to reach that tenant's own
        /// configuration document.
        /// </summary>
        private const string MSOIDCONFIGURL = "https://login.microsoftonline.com/common/v2.0/.well-known/openid-configuration";

        /// <summary>
        /// The key-set cache and the expiry map are both keyed by tenant id and are always read or
        /// written together under JwksLock, so a reader never sees one updated without the other.
        /// </summary>
        private static readonly Dictionary<string, JObject> CachedJwks = new Dictionary<string, JObject>();
        private static readonly Dictionary<string, DateTime> JwksCacheExpiry = new Dictionary<string, DateTime>();
        private static readonly object JwksLock = new object();

        /// <summary>
        /// Downloads the configuration on every call with a fresh HttpClient; the result is not
        /// cached, unlike the key sets.
        /// </summary>
        public static async Task<JObject> GetOpenIDConfig(string tenantId)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                return JObject.Parse(await httpClient.GetStringAsync(new Uri(MSOIDCONFIGURL.Replace("common", tenantId))));
            }
        }

        public static async Task<JsonWebToken> ProcessOpenIDIID_Token(string id_token, string validNonce)
        {
            JsonWebToken jwt = new JsonWebToken(id_token);
            // tid is read before the signature is checked because it decides which tenant's key
            // set has to be fetched.
            string tenantId = jwt.Payload["tid"].ToString();

            Uri configUri = new Uri(MSOIDCONFIGURL.Replace("common", tenantId));

            string publicKeyModulus;
            string publicKeyExponent;
            string validIssuer;

            using (HttpClient httpClient = new HttpClient())
            {
                bool refresh;
                // Only the staleness test runs under the lock, so the network fetch does not block
                // other threads; two threads may both refresh, and the later write wins.
                lock (JwksLock)
                    refresh = !JwksCacheExpiry.ContainsKey(tenantId) || JwksCacheExpiry[tenantId] < DateTime.Now;
                if (refresh)
                {
                    JObject oidConfig = await GetOpenIDConfig(tenantId);
                    JObject jwks = JObject.Parse(httpClient.GetStringAsync(new Uri(oidConfig["jwks_uri"].ToString())).Result);
                    lock (JwksLock)
                    {
                        // Existing entries are removed first because Dictionary.Add throws when
                        // the key is already present.
                        if (CachedJwks.ContainsKey(tenantId))
                            CachedJwks.Remove(tenantId);
                        if (JwksCacheExpiry.ContainsKey(tenantId))
                            JwksCacheExpiry.Remove(tenantId);

                        CachedJwks.Add(tenantId, jwks);
                        // Expiry uses local time one day ahead: a set fetched at 09:00 is reused
                        // until the first call after 09:00 the next day.
                        JwksCacheExpiry.Add(tenantId, DateTime.Now.AddDays(1));
                    }
                }

                string targetKeyId = jwt.Header["kid"].ToString();
                JObject tenantJwks;
                lock (JwksLock)
                    tenantJwks = CachedJwks[tenantId];
                // First throws if no cached key has the token's kid, for example a key published
                // after the cached set was fetched; that persists until the entry expires.
                JToken keyObject = tenantJwks["keys"].First(x => x["kid"].ToString() == targetKeyId);
                publicKeyModulus = keyObject["n"].ToString();
                publicKeyExponent = keyObject["e"].ToString();
                validIssuer = keyObject["issuer"].ToString();
            }

            // Signature and lifetime are verified before any claim is compared, and the first
            // failing check ends the call with an exception.
            jwt.Verify(publicKeyModulus, publicKeyExponent);

            if (jwt.Payload["iss"].ToString() != validIssuer)
                throw new Exception("Invalid Issuer");

            if (jwt.Payload["nonce"].ToString() != validNonce)
                throw new Exception("Invalid Nonce");

            // The audience must equal the configured client id exactly; if the setting is missing,
            // the empty default rejects every token that has an audience.
            if (jwt.Payload["aud"].ToString() != Settings.Settings.GetSetting("ADAPPClientId", ""))
                throw new Exception("Invalid Audience");

            return jwt;
        }

        /// <summary>
        /// Gets user info from the UserInfo endpoint using the bearer token obtained from the 3 legged flow.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="authCode">The authorization code.</param>
        /// <param name="redirectUri">The redirect URI.</param>
        /// <returns></returns>
        public static async Task<JObject> GetUserInfo(string tenantId, string authCode, string redirectUri)
        {
            // An authorization code can be redeemed only once, so GetUserInfo and GetGraphUserInfo
            // cannot both use the same code.
            JObject openIdConfig = await GetOpenIDConfig(tenantId);
            AuthResponse accessToken = await GetAccessToken(new Uri(openIdConfig["token_endpoint"].ToString()), authCode, redirectUri);

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken.AccessToken);
                return JObject.Parse(await httpClient.GetStringAsync(new Uri(openIdConfig["userinfo_endpoint"].ToString())));
            }
        }

        /// <summary>
        /// Gets user info from the MS Identity Graph api using the bearer token obtained from the 3 legged flow.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="authCode">The authorization code.</param>
        /// <param name="redirectUri">The redirect URI.</param>
        /// <returns></returns>
        public static async Task<JObject> GetGraphUserInfo(string tenantId, string authCode, string redirectUri)
        {
            JObject openIdConfig = await GetOpenIDConfig(tenantId);
            AuthResponse accessToken = await GetAccessToken(new Uri(openIdConfig["token_endpoint"].ToString()), authCode, redirectUri);

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken.AccessToken);
                return JObject.Parse(await httpClient.GetStringAsync(new Uri(GRAPHAPIBASEURL + "me")));
            }
        }

        /// <summary>
        /// Exchanges an authorization code at the token endpoint by posting the client credentials,
        /// redirect URI, code and the openid scope as a form.
        /// </summary>
        public static async Task<AuthResponse> GetAccessToken(Uri endpointUri, string authCode, string redirectUri)
        {
            AuthResponse accessTokenResponse = new AuthResponse();
            string clientId = Settings.Settings.GetSetting("ADAPPClientId", "");
            string clientSecret = Settings.Settings.GetSetting("ADAPPClientSecret", "");
            string scope = "openid";

            using (HttpClient httpClient = new HttpClient())
            {
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("client_id", clientId),
                    new KeyValuePair<string, string>("client_secret", clientSecret),
                    new KeyValuePair<string, string>("redirect_uri", redirectUri),
                    new KeyValuePair<string, string>("grant_type", "authorization_code"),
                    new KeyValuePair<string, string>("code", authCode),
                    new KeyValuePair<string, string>("scope", scope)
                });

                HttpResponseMessage response = await httpClient.PostAsync(endpointUri, content);
                if (response.IsSuccessStatusCode)
                {

                    string resultString = await response.Content.ReadAsStringAsync();
                    // An empty success body returns an AuthResponse whose fields are all unset; a
                    // non-empty body must contain access_token, expires_in and scope, or the
                    // indexer throws.
                    if (!string.IsNullOrEmpty(resultString))
                    {
                        Dictionary<string, string> responseObj = JsonConvert.DeserializeObject < Dictionary<string, string>>(resultString);
                        accessTokenResponse.AccessToken = responseObj["access_token"];
                        accessTokenResponse.ExpiresIn = responseObj["expires_in"];
                        accessTokenResponse.Scope = responseObj["scope"];
                    }
                }
                else
                {

                    // An error body such as {"error":"invalid_grant","error_description":"x"}
                    // becomes the message "invalid_grant: x", and an empty error body produces the
                    // generic message instead.
                    string resultString = response.Content.ReadAsStringAsync().Result;
                    if (!string.IsNullOrEmpty(resultString))
                    {
                        var res = JsonConvert.DeserializeObject(resultString);
                        JToken exceptionObject = (JToken)res;
                        var exceptions = exceptionObject.Children<JProperty>(); //Eg. error and error_description
                        var responseObj = BuildCustomError(exceptions);
                        throw new Exception(responseObj["error"] + ": " + responseObj["errorDetails"]);
                    }
                    throw new Exception("Exception occured on fetching the acess token.");
                }
                return accessTokenResponse;
            }
        }

        /// <summary>
        /// Both keys are always added because GetPropertyByName returns an empty string when a name
        /// is missing, so a body without error_description yields "invalid_grant: ".
        /// </summary>
        private static Dictionary<string, string> BuildCustomError(JEnumerable<JProperty> response)
        {
            Dictionary<string, string> errorMessages = new Dictionary<string, string>();
            var columns = response.ToArray();
            try
            {
                errorMessages.Add("error", GetPropertyByName(columns.ToList(), "error"));
                errorMessages.Add("errorDetails", GetPropertyByName(columns.ToList(), "error_description"));
            }
            catch (FormatException)
            {
            }
            return errorMessages;
        }

        /// <summary>
        /// Returns the value of the first property whose name matches ignoring case, or an empty
        /// string when none matches.
        /// </summary>
        private static string GetPropertyByName(List<JProperty> userArray, string columnName)
        {
            string result = string.Empty;
            foreach (JProperty column in userArray)
            {
                if (column.Name.ToLower() == columnName.ToLower())
                {
                    result = column.Value.ToString();
                    break;
                }

            }

            return result;
        }
    }
}
