using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;
using ZenvaFen.Security;

namespace SelteRia.Services
{
    public class AuthenticationController : ServiceController
    {
        /// <summary>
        /// Signs in with the credentials of the package; the caller's token (the client system's own before sign-in)
        /// names the system signed into.
        /// </summary>
        public async Task<AuthenticationResponse> AuthenticateUser([FromBody] JObject body)
        {
            var package = body.Arg<JObject>("authenticationPackage");
            Guid? systemToken = SessionToken == Guid.Empty ? null : SessionToken;
            return await AuthenticationData.AuthenticateUserCredentials(package.Arg<string>("username"), package.Arg<string>("password"),
                systemToken, false, package.Arg<string>("secondFactor"), null, null, Logger);
        }

        public Task<User> GetSessionUser() => UserData.GetUser(RequestorId, RequestorId, true);

        public Task<ClientSystem> GetAuthenticatedSystem() => AuthenticationData.GetClientSystemBySession(AuthenticationId, RequestorId);

        public Task<TDS_School> GetCurrentUserSchool() => AuthenticationData.GetSchool(AuthenticationId);

        public Task<PermissionSet> GetPermissionSet() => AuthenticationData.GetUserPermissions(RequestorId, AuthenticationId);

        public Task SetCurrentUserSchool([FromBody] JObject body) => AuthenticationData.SetSchoolID(SessionToken, body.Arg<int>("schoolId"));
    }
}
