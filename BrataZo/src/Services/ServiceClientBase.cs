// The sending side of the generated TDS service clients (Clients/*Client.cs). One convention for every operation:
//   POST {TDS_ServicesPath}/{Controller}/{Action}   for the client method {Controller}_{Action}Async
//        (e.g. RoomsClient.Rooms_RoomCodeInUseAsync -> POST {base}/Rooms/RoomCodeInUse)
//   body: a JSON object of the arguments named by parameter ({"userId":1,"code":"A1"}); {} when there are none
//   Authorization: Bearer <TDSAuthorization session token> (the system token when no session is signed in)
//   reply: 2xx with the JSON result (empty for operations without one); any other status throws ApiException.
// JSON is Newtonsoft with enums as strings. The base path is set through IClientBase.ConfigureBasePath
// (ZenvaFen AddTDSAdapter: CALLANIX:TDS_ServicesPath) and is shared by all clients.
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ZenvaFen;
using ZenvaFen.Dependency;
using ZenvaFen.Security.Errors;
using ZenvaFen.Session;

namespace BrataZo.Services
{
    public abstract class ServiceClientBase : IClientBase
    {
        private static readonly HttpClient _http = new HttpClient();
        private static string _basePath;
        private readonly string _controller;

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter(), new SelteRia.Authentication.CredentialDescriptorConverter() }
        };

        protected ServiceClientBase(string controller)
        {
            _controller = controller;
        }

        public void ConfigureBasePath(string baseAddress)
        {
            _basePath = baseAddress?.TrimEnd('/');
        }

        protected async Task Call(object arguments, [CallerMemberName] string operation = null)
        {
            await Send(arguments, operation);
        }

        protected async Task<T> Call<T>(object arguments, [CallerMemberName] string operation = null)
        {
            var (status, headers, body) = await Send(arguments, operation);
            try
            {
                return string.IsNullOrEmpty(body) ? default(T) : JsonConvert.DeserializeObject<T>(body, JsonSettings);
            }
            catch (JsonException exception)
            {
                throw new ApiException("Could not deserialize the response body.", status, body, headers, exception);
            }
        }

        private async Task<(int, IReadOnlyDictionary<string, IEnumerable<string>>, string)> Send(object arguments, string operation)
        {
            if (_basePath == null)
                throw new InvalidOperationException("The TDS services path is not configured: call AddTDSAdapter with CALLANIX:TDS_ServicesPath set");
            // {Controller}_{Action}Async -> {Controller}/{Action}
            var action = operation.Substring(_controller.Length + 1, operation.Length - _controller.Length - 1 - "Async".Length);
            using var request = new HttpRequestMessage(HttpMethod.Post, _basePath + "/" + _controller + "/" + action);
            request.Content = new StringContent(JsonConvert.SerializeObject(arguments ?? new { }, JsonSettings), Encoding.UTF8, "application/json");
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            var token = AuthorizationToken();
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => h.Value);
            var body = await response.Content.ReadAsStringAsync();
            var status = (int)response.StatusCode;
            if (!response.IsSuccessStatusCode)
                throw new ApiException("The HTTP status code of the response was not expected (" + status + ").", status, body, headers, null);
            return (status, headers, body);
        }

        // The session token of the call context (CallContext.CallInAuthContext), else of the claims, else of the session
        // (where the desktop app keeps it),
        // else the client system's own token for calls made before sign-in.
        private static string AuthorizationToken()
        {
            var token = CallContext.GetData("TDSAuthorization")?.ToString();
            if (string.IsNullOrEmpty(token) || token == Guid.Empty.ToString())
                token = SessionAccess.GetClaim("TDSAuthorization");
            if (string.IsNullOrEmpty(token) || token == Guid.Empty.ToString())
                token = SessionAccess.Get("TDSAuthorization")?.ToString();
            if (string.IsNullOrEmpty(token) || token == Guid.Empty.ToString())
                token = ZenvaFen.Settings.Settings.GetSetting("SystemToken", "");
            return token;
        }
    }

    /// <summary>
    /// Hands out a service client for one using block: <c>using (var client = new ServicesClient&lt;RoomsClient&gt;())</c>.
    /// </summary>
    public class ServicesClient<T> : IDisposable where T : ServiceClientBase, new()
    {
        private T _client = new T();

        public T GetClient()
        {
            return _client ?? throw new ObjectDisposedException(nameof(ServicesClient<T>));
        }

        public void Dispose()
        {
            _client = null;
        }
    }
}
