/*
 * Handles sign-in and the signed-in session: password and passkey sign-in, session checks and
 * timeouts, and the session's user, school, systems, groups and permissions. It also covers
 * impersonation, passwords, the profile picture and second-factor setup. Sign-in calls first use
 * SignInSystemToken to work out which client system is meant, then hand the credentials to
 * AuthenticationData. The other calls act on the session through RequestorId, AuthenticationId,
 * SessionToken and SchoolId.
 */
using Fido2NetLib;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Authentication;
using SelteRia.Business;
using SelteRia.Model;
using ZenvaFen.Security;
using UserTwoFactor = SelteRia.DBData.Authentication.Model.UserTwoFactor;

namespace SelteRia.Services
{
    public class AuthenticationController : ServiceController
    {
        /// <summary>
        /// The system signed into: the caller's session's where the token names a session (001 sends it once one is
        /// set), else the token as the client system's own (before sign-in); none is client system 1.
        /// </summary>
        private static async Task<Guid?> SignInSystemToken() =>
            SessionToken == Guid.Empty ? null : RequestorId > 0 ? await ClientSystemData.GetIdentificationToken(ClientSystemId) : SessionToken;

        /// <summary>
        /// Signs in with the credentials of the package, into the system of SignInSystemToken.
        /// </summary>
        public async Task<AuthenticationResponse> AuthenticateUser([FromBody] JObject body)
        {
            // The username, password and optional secondFactor all sit inside
            // authenticationPackage, not at the top level of the body.
            var package = body.Arg<JObject>("authenticationPackage");
            // SignInSystemToken gives null when SessionToken is empty. When RequestorId is above
            // zero it gives the identification token of the session's ClientSystemId, and
            // otherwise it returns SessionToken itself. Because that method is static,
            // SessionToken, RequestorId and ClientSystemId are static members read at call time.
            return await AuthenticationData.AuthenticateUserCredentials(package.Arg<string>("username"), package.Arg<string>("password"),
                await SignInSystemToken(), false, package.Arg<string>("secondFactor"), null, null, Logger);
        }

        /// <summary>
        /// The second step of a sign-in that asked for a second factor: the package carries it.
        /// </summary>
        public Task<AuthenticationResponse> Verify([FromBody] JObject body) => AuthenticateUser(body);

        /// <summary>
        /// Signs in with a passkey: the package carries the assertion (JSON), the options it answers and any second factor.
        /// </summary>
        public async Task<AuthenticationResponse> AuthenticateFido2([FromBody] JObject body, [FromServices] IFido2 fido2) =>
            await AuthenticationData.AuthenticateUserFido2(fido2, body.Arg<JObject>("authenticationFido2Package").Arg<string>("credential"),
                body.Arg<JObject>("authenticationFido2Package").Arg<AssertionOptions>("options"), await SignInSystemToken(),
                false, body.Arg<JObject>("authenticationFido2Package").Arg<string>("secondFactor"), null, null, Logger);

        /// <summary>
        /// Takes the same path as AuthenticateFido2, just as Verify does for AuthenticateUser: the
        /// second step resends the package with its secondFactor.
        /// </summary>
        public Task<AuthenticationResponse> VerifyFido2([FromBody] JObject body, [FromServices] IFido2 fido2) => AuthenticateFido2(body, fido2);

        /// <summary>
        /// Issues assertion options for a named user before sign-in; the client answers them and
        /// sends both the credential and the options back in authenticationFido2Package.
        /// </summary>
        public Task<AssertionOptions> AuthenticateFido2Options([FromBody] JObject body, [FromServices] IFido2 fido2) =>
            AuthenticationData.GetFido2Challenge(fido2, body.Arg<string>("username"));

        /// <summary>
        /// Issues the same challenge, keyed by the session's RequestorId instead of a username, for
        /// a caller who is already signed in.
        /// </summary>
        public Task<AssertionOptions> AuthenticateFido2OptionsAuthenticated([FromServices] IFido2 fido2) => AuthenticationData.GetFido2Challenge(fido2, RequestorId);

        public Task<TDS_School.AuthenticationModes> AuthenticationMode() => AuthenticationData.GetUserAuthMode(RequestorId);

        /// <summary>
        /// Whether the user's session (its authentication token) is live for the calling client system (its token).
        /// </summary>
        public Task<bool> CheckUserSession([FromBody] JObject body) => AuthenticationData.UpdateSessionActivationAsync(body.Arg<Guid>("authenticationToken"), SessionToken);

        /// <summary>
        /// Whether the session is too old for changes that ask for a fresh sign-in (AuthenticationData.CheckSessionAge).
        /// </summary>
        public async Task<bool> ShouldVerify() => !await AuthenticationData.CheckSessionAge(AuthenticationId);

        public Task EndUserSession() => AuthenticationData.EndUserSession(RequestorId, AuthenticationId);

        public Task<DateTime> GetSessionTimeout() => AuthenticationData.GetSessionTimeout(AuthenticationId);

        public Task<User> GetSessionUser() => UserData.GetUser(RequestorId, RequestorId, true);

        public Task<ClientSystem> GetAuthenticatedSystem() => AuthenticationData.GetClientSystemBySession(AuthenticationId, RequestorId);

        public Task<IEnumerable<ClientSystem>> GetClientSystems() => ClientSystemData.GetClientSystemListForUser(RequestorId);

        /// <summary>
        /// GetCurrentUserSchool and GetAuthenticatedSchool make the same call, so both return the
        /// school of AuthenticationId.
        /// </summary>
        public Task<TDS_School> GetCurrentUserSchool() => AuthenticationData.GetSchool(AuthenticationId);

        public Task<TDS_School> GetAuthenticatedSchool() => AuthenticationData.GetSchool(AuthenticationId);

        /// <summary>
        /// Subscriptions are looked up by SessionToken together with the school and requester.
        /// </summary>
        public Task<IEnumerable<NORLAVEX_ProductSubscription>> GetAuthenticatedSubscriptions() =>
            ProductSubscriptionData.GetProductSubscriptionList(SessionToken, SchoolId, RequestorId);

        public Task<IEnumerable<TDS_UserGroup>> GetCurrentUserGroups() => UserGroupData.GetUserMemberUserGroups(RequestorId, RequestorId);

        public Task<PermissionSet> GetPermissionSet() => AuthenticationData.GetUserPermissions(RequestorId, AuthenticationId);

        public Task<IEnumerable<TDS_UserSchool>> ListForUser() => SchoolData.GetUserSchoolList(RequestorId);

        /// <summary>
        /// The chosen school is set on the session keyed by SessionToken, not by AuthenticationId
        /// as in the school reads above.
        /// </summary>
        public Task SetCurrentUserSchool([FromBody] JObject body) => AuthenticationData.SetSchoolID(SessionToken, body.Arg<int>("schoolId"));

        /// <summary>
        /// Built directly from the session's SchoolId, with no await.
        /// </summary>
        public SchoolTwoFactor GetSchoolTwoFactorSettings() => new SchoolTwoFactor(SchoolId);

        /// <summary>
        /// Impersonates by user id. The teacher and student forms below take a code looked up
        /// within the session's school, and EndImpersonation acts on AuthenticationId.
        /// </summary>
        public Task ImpersonateUser([FromBody] JObject body) => AuthenticationData.ImpersonateUser(body.Arg<int>("userId"), RequestorId, AuthenticationId);

        public Task ImpersonateTeacher([FromBody] JObject body) =>
            AuthenticationData.ImpersonateTeacher(body.Arg<string>("teacherCode"), SchoolId, RequestorId, AuthenticationId);

        public Task ImpersonateStudent([FromBody] JObject body) =>
            AuthenticationData.ImpersonateStudent(body.Arg<string>("studentCode"), SchoolId, RequestorId, AuthenticationId);

        public Task EndImpersonation() => AuthenticationData.EndImpersonation(AuthenticationId);

        /// <summary>
        /// The password rules the package's password breaks (none: it passes).
        /// </summary>
        public Task<IEnumerable<int>> ValidatePassword([FromBody] JObject body) =>
            UserData.ValidatePassword(RequestorId, body.Arg<JObject>("data").Arg<string>("password"), SchoolId);

        /// <summary>
        /// Reads the password from the data object, as ValidatePassword does, and sets it for the
        /// requester in the session's school.
        /// </summary>
        public Task UpdatePassword([FromBody] JObject body) => UserData.UpdatePassword(SchoolId, body.Arg<JObject>("data").Arg<string>("password"), RequestorId);

        public Task UpdateProfilePicture([FromBody] JObject body) => UserData.UpdateProfilePicture(body.Arg<byte[]>("data"), SchoolId, RequestorId);

        public Task ClearProfilePicture() => UserData.ClearProfilePicture(SchoolId, RequestorId);

        /// <summary>
        /// The requester is passed as both the user and the acting user, so the passkey named
        /// deviceName is looked up among the caller's own.
        /// </summary>
        public Task PasswordlessDisable([FromBody] JObject body) => UserData.RemoveFido2Config(RequestorId, body.Arg<string>("deviceName"), RequestorId);

        public Task<UserTwoFactor> GetSessionTwoFactorConfig() => AuthenticationData.GetUserTwoFactor(RequestorId, RequestorId);

        public Task DisableSessionTwoFactorConfig() => AuthenticationData.DisableTwoFactor(RequestorId, RequestorId);

        /// <summary>
        /// type arrives as an integer and is cast to UserTwoFactor.TwoFactorTypes. An enum cast
        /// keeps any integer, so client and server must agree on the numbering; the same holds for
        /// the two calls below.
        /// </summary>
        public Task<string> CheckTwoFactorMode([FromBody] JObject body) => AuthenticationData.CheckTwoFactorOptionValid((UserTwoFactor.TwoFactorTypes)body.Arg<int>("type"), RequestorId);

        public Task SendInitialSecurityCode([FromBody] JObject body) => AuthenticationData.SendInitialSecurityCode((UserTwoFactor.TwoFactorTypes)body.Arg<int>("type"), RequestorId);

        public Task SetTwoFactorConfig([FromBody] JObject body) =>
            AuthenticationData.SetTwoFactor((UserTwoFactor.TwoFactorTypes)body.Arg<int>("type"), body.Arg<string>("response"), RequestorId);

        /// <summary>
        /// Takes the secret and code straight from the body; no requester or school goes with them.
        /// </summary>
        public void CheckAuthenticatorResult([FromBody] JObject body) => AuthenticationData.CheckAuthenticatorResult(body.Arg<string>("secret"), body.Arg<string>("code"));

        /// <summary>
        /// The URL is built from the secret in the body and the requester.
        /// </summary>
        public Task<string> GetAuthenticatorURL([FromBody] JObject body) => AuthenticationData.GetAuthenticatorURL(body.Arg<string>("secret"), RequestorId);
    }
}
