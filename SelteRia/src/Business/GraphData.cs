/*
 * Wraps the sign-in code exchange and the Microsoft Graph reads for the app's Azure AD
 * integration. GetAccessToken posts an authorization code to the identity platform token endpoint
 * and yields a bearer token. Each Graph method sends that token through SendGraphQuery and turns
 * the JSON reply into model objects with the Build helpers, which read fields by name through
 * GetPropertyByName. Client id, secret and redirect address are read from Settings on each call.
 * Failed Graph replies are reported differently by each method: as an error message, as null, as a
 * thrown exception, or as an early end to paging.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SelteRia.Model.Graph;
using ZenvaFen.Settings;
using User = SelteRia.Model.User;

namespace SelteRia.Business
{
    public static class GraphData
    {
        /// <summary>
        /// Base address prepended in GetAzureADUsers; the other methods spell the full address out,
        /// so editing this constant does not redirect them.
        /// </summary>
        public const string GRAPHAPIBASEURL = "https://graph.microsoft.com/v1.0/";

        /// <summary>
        /// Exposes just the client id from settings, empty when unset; the client secret is not
        /// part of the returned object.
        /// </summary>
        public static AuthResponse GetAzureADAPPSettings()
        {
            return new AuthResponse
            {
                ClientId = Settings.GetSetting("ADAPPClientId", "")
            };
        }

        /// <summary>
        /// Reads the signed-in user's own record and reports which fields it has, not their values.
        /// Any non-success status, not only an authorization failure, yields the message below.
        /// </summary>
        public static async Task<AuthResponse> GetAzureADProfileProperties(string accessToken)
        {
            var result = new AuthResponse();           
            var requestUrl = $@"https://graph.microsoft.com/v1.0/me/";

            var response = await SendGraphQuery(accessToken, requestUrl);

            if (response.IsSuccessStatusCode)
            {
                string resultString = response.Content.ReadAsStringAsync().Result;
                dynamic res = JsonConvert.DeserializeObject(resultString);

                JToken profileObject = res;
                // Top-level properties of the returned object; for example, an object with id and
                // mail gives the names id and mail.
                var properties = profileObject.Children<JProperty>();

                result.Properties = BuildProfileProperties(properties);
            }
            else
            {
                // Client is not authorized
                result.ErrorMessage = "You are not authorized to access profile properties";
            }

            return result;
        }

        /// <summary>
        /// Lists groups from one Graph request, then adds the organisation name using the same
        /// token.
        /// </summary>
        public static async Task<AuthResponse> GetAzureADUserGroups(string accessToken)
        {
            var result = new AuthResponse();
            var requestUrl = $@"https://graph.microsoft.com/v1.0/groups/";

            var response = await SendGraphQuery(accessToken, requestUrl);
        
            if (response.IsSuccessStatusCode)
            {
                string resultString = response.Content.ReadAsStringAsync().Result;
                dynamic res = JsonConvert.DeserializeObject(resultString);
                var dataValue = res.value;
                var resultValue = (JArray)dataValue;
                result.Groups = BuildUserGroups(resultValue);
                // Second Graph call; it throws if the organisation lookup fails, so a successful
                // group read can still end in an exception.
                result.OrganisationName = await GetAzureADOrganisationName(accessToken);
            }
            else
            {
                // Client is not authorized
                result.ErrorMessage = "You are not authorized to access user groups";
            }

            return result;
        }

        /// <summary>
        /// Collects the members of one group across all result pages, mapping each member's fields
        /// to a User through mappingConfig and userType.
        /// </summary>
        public static async Task<List<User>> GetAzureADUsers(string accessToken, string userGroupId, Model.Graph.Mapping mappingConfig, Model.User.UserType userType, int requestorId)
        {
            var result = new List<User>();  
            var requestUrl = GRAPHAPIBASEURL + $@"groups/{userGroupId}/members";

            while (!string.IsNullOrEmpty(requestUrl))
            {
                var response = await SendGraphQuery(accessToken, requestUrl);
                // Cleared before the status check so a failed page ends the loop; members gathered
                // from earlier pages are still returned and no error is raised.
                requestUrl = null;

                if (response.IsSuccessStatusCode)
                {
                    string resultString = await response.Content.ReadAsStringAsync();
                    dynamic res = JsonConvert.DeserializeObject(resultString);
                    var dataValue = res.value;
                    var resultValue = (JArray)dataValue;
                    result.AddRange(BuildUsers(resultValue, mappingConfig, userType, requestorId));
                    // Graph's continuation address. On the last page the property is absent, the
                    // cast yields null and the while condition stops the loop.
                    requestUrl = (string)((JObject)res)["@odata.nextLink"];
                }
            }

            return result;
        }

        /// <summary>
        /// Fetch user azure ad info based on auth code recieved at login.
        /// </summary>
        /// <param name="authCode"></param>
        /// <param name="redirectUri"></param>
        /// <returns></returns>
        public static async Task<JToken?> GetAzureADUserInfo(string authCode, string redirectUri)
        {
            var requestUrl = $@"https://graph.microsoft.com/v1.0/me";
            // Exchanges the login code using the default scope. The token is used once here and
            // not returned, and a token error surfaces as the exception thrown by GetAccessToken.
            var accessToken = await GetAccessToken(authCode, redirectUri);
            var response = await SendGraphQuery(accessToken.AccessToken, requestUrl);

            if (response.IsSuccessStatusCode)
            {
                return JToken.Parse(await response.Content.ReadAsStringAsync());
            }

            // A non-success Graph status gives null rather than an exception.
            return null;
        }

        /// <summary>
        /// Returns the display name of the first organisation entry; unlike the profile and group
        /// readers, it throws on a non-success status.
        /// </summary>
        public static async Task<string> GetAzureADOrganisationName(string accessToken)
        {
            string result = string.Empty;
            var requestUrl = $@"https://graph.microsoft.com/v1.0/organization/";

            var response = await SendGraphQuery(accessToken, requestUrl);

            if (response.IsSuccessStatusCode)
            {
                string resultString = response.Content.ReadAsStringAsync().Result;
                dynamic res = JsonConvert.DeserializeObject(resultString);
                var dataValue = res.value;
                var resultValue = (JArray)dataValue;
                result = BuildOrganizationName(resultValue);
            }
            else
            {
                throw new Exception("Exception occured on fetching organisation name.");
            }

            return result;
        }

        /// <summary>
        /// Redeems an authorization code at the common token endpoint using the authorization-code
        /// grant with the configured client credentials.
        /// </summary>
        public static async Task<AuthResponse> GetAccessToken(string authCode, string redirectUri = null, string scope = null)
        {
            var result = new AuthResponse();
            var clientId = Settings.GetSetting("ADAPPClientId", "");
            var clientSecret = Settings.GetSetting("ADAPPClientSecret", "");
            // A null redirectUri or scope falls back to the configured redirect address or to
            // openid plus User.Read; an empty string is sent as given.
            redirectUri = redirectUri ?? Settings.GetSetting("ADAPPRedirectUri", "");
            scope = scope ?? "openid https://graph.microsoft.com/User.Read";

            using (var httpClient = new HttpClient())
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

                HttpResponseMessage response = await httpClient.PostAsync("https://login.microsoftonline.com/common/oauth2/v2.0/token", content);

                if (response.IsSuccessStatusCode)
                {
                    string resultString = await response.Content.ReadAsStringAsync();

                    // An empty success body leaves AccessToken, ExpiresIn and Scope null in the
                    // returned object.
                    if (!string.IsNullOrEmpty(resultString))
                    {
                        // Reads the reply as flat string pairs. Only access_token, expires_in and
                        // scope are kept, so any other token in the reply is dropped.
                        var responseObj = JsonConvert.DeserializeObject<Dictionary<string, string>>(resultString);

                        result.AccessToken = responseObj["access_token"];
                        result.ExpiresIn = responseObj["expires_in"];
                        result.Scope = responseObj["scope"];
                    }
                }
                else
                {
                    string resultString = response.Content.ReadAsStringAsync().Result;

                    if (!string.IsNullOrEmpty(resultString))
                    {
                        dynamic res = JsonConvert.DeserializeObject(resultString);
                        JToken exceptionObject = res;
                        var exceptions = exceptionObject.Children<JProperty>();
                        var responseObj = BuildCustomError(exceptions);
                        // The message is the error code, a colon, then the description, for
                        // example invalid_grant followed by the server's explanation. Missing
                        // fields appear as empty text.
                        throw new Exception(responseObj["error"] + ": " + responseObj["errorDetails"]);
                    }

                    throw new Exception("Exception occured on fetching the acess token.");
                }

            }
            return result;
        }

        /// <summary>
        /// Issues one authenticated GET and returns the raw response without checking its status,
        /// leaving success handling to each caller.
        /// </summary>
        private static async Task<HttpResponseMessage> SendGraphQuery(string accessToken, string requestUrl)
        {
            using (var httpClient = new HttpClient())
            {
                // Clear and reset the HttpClient for graph request.
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                // Retrieve the requested data from Graph URL
                return await httpClient.GetAsync(new Uri(requestUrl));
            }
        }

        /// <summary>
        /// Collects only the property names of the profile object, in the order Graph sent them,
        /// including any annotation keys the reply carries.
        /// </summary>
        private static List<string> BuildProfileProperties(JEnumerable<JProperty> response)
        {
            var records = new List<string>();
            var properties = response.ToArray();
            try
            {
                foreach (var property in properties)
                {
                    records.Add(property.Name);
                }
            }
            catch (FormatException)
            {

            }
            return records;
        }

        /// <summary>
        /// Pulls the OAuth error code and error_description into the fixed keys error and
        /// errorDetails for the message in GetAccessToken. Absent fields map to empty strings, so
        /// both keys are always present.
        /// </summary>
        private static Dictionary<string, string> BuildCustomError(JEnumerable<JProperty> response)
        {
            var records = new Dictionary<string, string>();
            var properties = response.ToArray();
            try
            {
                records.Add("error", GetPropertyByName(properties.ToList(), "error"));
                records.Add("errorDetails", GetPropertyByName(properties.ToList(), "error_description"));
            }
            catch (FormatException)
            {

            }
            return records;
        }

        /// <summary>
        /// Builds one UserGroup per array element from five named fields, each empty when Graph
        /// omits it.
        /// </summary>
        private static List<UserGroup> BuildUserGroups(JArray response)
        {
            var results = new List<UserGroup>();

            foreach (JToken data in response.Children())
            {
                var properties = data.Children<JProperty>();
                var displayValues = properties.ToList();
                try
                {
                    // Groups are read by property name, so the order and count of the fields Graph
                    // returns do not matter; a group without an id is skipped by the catch below.
                    var userGroup = new UserGroup(GetPropertyByName(displayValues, "id"), GetPropertyByName(displayValues, "deletedDateTime"), GetPropertyByName(displayValues, "description"), GetPropertyByName(displayValues, "displayName"), GetPropertyByName(displayValues, "visibility"));

                    results.Add(userGroup);
                }
                catch (FormatException)
                {

                }
            }

            return results;
        }

        private static string BuildOrganizationName(JArray response)
        {
            string result = string.Empty;
            // Only the first organisation in the array is read.
            var properties = response[0].Children<JProperty>();
            var displayValues = properties.ToList();
            try
            {
                result = GetPropertyByName(displayValues, "displayName");
            }
            catch (FormatException)
            {

            }

            return result;
        }

        /// <summary>
        /// Maps each member to a User with a first name, a last name and one primary email, taking
        /// the Graph field names from mappingConfig rather than from fixed names.
        /// </summary>
        private static List<User> BuildUsers(JArray response, Model.Graph.Mapping mappingConfig, Model.User.UserType userType, int requestorId)
        {
            var results = new List<User>();

            // Loop through the User jarray.
            foreach (JToken data in response.Children())
            {
                var user = new User();
                // For each user it returns properties.
                var properties = data.Children<JProperty>();
                // Convert the properties to list.
                var displayValues = properties.ToList();
                try
                {
                    user.FirstName = GetPropertyByName(displayValues, mappingConfig.FirstName);
                    user.LastName = GetPropertyByName(displayValues, mappingConfig.LastName);
                    user.Emails = new List<Model.EmailAddress> { new Model.EmailAddress
                    {
                        Primary = true,
                        Address = GetPropertyByName(displayValues, mappingConfig.EmailAddress)
                    } };

                    // Only Teacher and Student get a code, each read through its own mapping
                    // entry; any other user type is added without one.
                    switch (userType)
                    {
                        case User.UserType.Teacher:
                            user.TeacherCode = GetPropertyByName(displayValues, mappingConfig.Teacher.Code);
                            break;

                        case User.UserType.Student:
                            user.StudentCode = GetPropertyByName(displayValues, mappingConfig.Student.Code);
                            break;
                    }

                    results.Add(user);
                }
                catch (FormatException)
                {

                }
            }

            return results;
        }

        /// <summary>
        /// Case-insensitive lookup that lower-cases both names, so a mapping of GivenName matches
        /// givenName. The first match wins, and a missing field gives an empty string rather than
        /// an error.
        /// </summary>
        private static string GetPropertyByName(List<JProperty> userArray, string columnName)
        {
            string result = string.Empty;
            foreach (var item in userArray)
            {
                if (item.Name.ToLower() == columnName.ToLower())
                {
                    // ToString gives the token's text; a nested object or array comes back as its
                    // JSON text.
                    result = item.Value.ToString();
                    break;
                }
            }

            return result;
        }
    }
}
