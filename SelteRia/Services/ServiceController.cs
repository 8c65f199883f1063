using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using ZenvaFen.Session;

namespace SelteRia.Services
{
    /// <summary>
    /// Base of the service controllers: the caller's user, school and tokens from the claims that
    /// SessionClaimsMiddleware set, and a logger for the business calls that take one.
    /// </summary>
    public abstract class ServiceController : ControllerBase
    {
        protected static int RequestorId => SessionAccess.UserID;
        protected static int SchoolId => SessionAccess.GetClaim<int>("SchoolID");
        protected static int ClientSystemId => SessionAccess.GetClaim<int>("ClientSystemID");
        /// <summary>
        /// The session token the caller holds (AuthenticationResponse.SessionIdentifier).
        /// </summary>
        protected static Guid SessionToken => SessionAccess.GetTDSAuthorization();
        /// <summary>
        /// The session's authentication token (AuthenticationResponse.AuthenticationIdentifier).
        /// </summary>
        protected static Guid AuthenticationId => Guid.TryParse(SessionAccess.ID, out Guid id) ? id : Guid.Empty;
        protected ILogger Logger => HttpContext.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger(GetType());
    }

    /// <summary>
    /// The arguments of a call: the body is one JSON object keyed by the client's parameter names.
    /// </summary>
    public static class ServiceArguments
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter(), new Authentication.CredentialDescriptorConverter() } });

        /// <summary>
        /// The argument of that name (in any case), or its type's default when the body has none.
        /// </summary>
        public static T Arg<T>(this JObject body, string name)
        {
            return body?.GetValue(name, StringComparison.OrdinalIgnoreCase) is JToken value ? value.ToObject<T>(Serializer) : default;
        }
    }
}
