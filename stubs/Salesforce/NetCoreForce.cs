// Stands in for the NetCoreForce.Client package (not served): the members SalesforceClient calls,
// done over HttpClient against the Salesforce REST API (OAuth 2.0 username-password token request,
// SOQL query with nextRecordsUrl paging, sObject create and update). Point the token request
// at another host with the SFTokenRequestEndPointUrl setting.
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetCoreForce.Client.Models;

namespace NetCoreForce.Client.Models
{
    public class CreateResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }
    }

    public class AccessTokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("instance_url")]
        public string InstanceUrl { get; set; }
    }

    public class ErrorResponse
    {
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}

namespace NetCoreForce.Client
{
    public class ForceApiException : Exception
    {
        public List<ErrorResponse> Errors { get; }

        public ForceApiException(string message, List<ErrorResponse> errors) : base(message)
        {
            Errors = errors ?? new List<ErrorResponse>();
        }

        internal static async Task EnsureSuccess(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode) return;
            var body = await response.Content.ReadAsStringAsync();
            var errors = new List<ErrorResponse>();
            try
            {
                var token = string.IsNullOrWhiteSpace(body) ? null : JToken.Parse(body);
                if (token is JArray array)
                    errors = array.ToObject<List<ErrorResponse>>();
                else if (token is JObject obj && obj["error"] != null)
                    errors.Add(new ErrorResponse { ErrorCode = (string)obj["error"], Message = (string)obj["error_description"] });
            }
            catch (JsonException) { }
            throw new ForceApiException($"{(int)response.StatusCode} {response.ReasonPhrase}", errors);
        }
    }

    public class AuthenticationClient
    {
        public const string DefaultTokenRequestEndpointUrl = "https://login.salesforce.com/services/oauth2/token";

        public string ApiVersion { get; set; } = "v59.0";
        public AccessTokenResponse AccessInfo { get; private set; }

        public async Task UsernamePasswordAsync(string clientId, string clientSecret, string username, string password, string tokenRequestEndpointUrl = DefaultTokenRequestEndpointUrl)
        {
            if (string.IsNullOrEmpty(tokenRequestEndpointUrl)) tokenRequestEndpointUrl = DefaultTokenRequestEndpointUrl;
            using (var http = new HttpClient())
            {
                var response = await http.PostAsync(tokenRequestEndpointUrl, new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "password",
                    ["client_id"] = clientId,
                    ["client_secret"] = clientSecret,
                    ["username"] = username,
                    ["password"] = password
                }));
                await ForceApiException.EnsureSuccess(response);
                AccessInfo = JsonConvert.DeserializeObject<AccessTokenResponse>(await response.Content.ReadAsStringAsync());
            }
        }
    }

    public class ForceClient
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly string _instanceUrl;
        private readonly string _dataPath;
        private readonly string _accessToken;

        public ForceClient(string instanceUrl, string apiVersion, string accessToken)
        {
            _instanceUrl = instanceUrl.TrimEnd('/');
            _dataPath = $"{_instanceUrl}/services/data/{apiVersion}";
            _accessToken = accessToken;
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string url, JObject body = null)
        {
            var request = new HttpRequestMessage(method, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
            if (body != null) request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
            var response = await Http.SendAsync(request);
            await ForceApiException.EnsureSuccess(response);
            return response;
        }

        /// <summary>
        /// All records of a SOQL query, following nextRecordsUrl until done.
        /// </summary>
        public async Task<List<T>> Query<T>(string queryString)
        {
            var records = new List<T>();
            string url = $"{_dataPath}/query?q={Uri.EscapeDataString(queryString)}";
            while (url != null)
            {
                var page = JObject.Parse(await (await Send(HttpMethod.Get, url)).Content.ReadAsStringAsync());
                foreach (var record in page["records"] ?? new JArray())
                    records.Add(record.ToObject<T>());
                var next = (string)page["nextRecordsUrl"];
                url = (bool?)page["done"] == false && next != null ? _instanceUrl + next : null;
            }
            return records;
        }

        public async Task<CreateResponse> CreateRecord<T>(string sObjectTypeName, T sObject)
        {
            var response = await Send(HttpMethod.Post, $"{_dataPath}/sobjects/{sObjectTypeName}", ToBody(sObject));
            return JsonConvert.DeserializeObject<CreateResponse>(await response.Content.ReadAsStringAsync());
        }

        public async Task UpdateRecord<T>(string sObjectTypeName, string objectId, T sObject)
        {
            await Send(HttpMethod.Patch, $"{_dataPath}/sobjects/{sObjectTypeName}/{objectId}", ToBody(sObject));
        }

        /// <summary>
        /// The record's fields without nulls and without Id, which Salesforce takes from the URL.
        /// </summary>
        private static JObject ToBody<T>(T sObject)
        {
            var body = JObject.FromObject(sObject, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            body.Remove("Id");
            body.Remove("attributes");
            return body;
        }
    }
}
