// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Passes "Authentication" to ServiceClientBase. Parameterless operations pass null instead of
    /// an empty object; the others wrap their parameters in an anonymous object whose property
    /// names match the parameter names, so those names form each call's argument shape.
    /// </summary>
    public class AuthenticationClient : ServiceClientBase
    {
        public AuthenticationClient() : base("Authentication") { }

        /// <summary>
        /// The Fido2 pair here and the AuthenticateUser/Verify pair each share one package type and
        /// one property name, differing only in the operation called.
        /// </summary>
        public Task<AuthenticationResponse> Authentication_AuthenticateFido2Async(AuthenticationFido2Package authenticationFido2Package) => Call<AuthenticationResponse>(new { authenticationFido2Package });
        /// <summary>
        /// Takes a username, while the Authenticated variant below sends no argument object.
        /// </summary>
        public Task<AssertionOptions> Authentication_AuthenticateFido2OptionsAsync(string username) => Call<AssertionOptions>(new { username });
        public Task<AssertionOptions> Authentication_AuthenticateFido2OptionsAuthenticatedAsync() => Call<AssertionOptions>(null);
        public Task<AuthenticationResponse> Authentication_AuthenticateUserAsync(AuthenticationPackage authenticationPackage) => Call<AuthenticationResponse>(new { authenticationPackage });
        public Task<AuthenticationModes> Authentication_AuthenticationModeAsync() => Call<AuthenticationModes>(null);
        /// <summary>
        /// secret and code are sent together, and the method returns a plain Task with no result
        /// value.
        /// </summary>
        public Task Authentication_CheckAuthenticatorResultAsync(string secret, string code) => Call(new { secret, code });
        public Task<string> Authentication_CheckTwoFactorModeAsync(int type) => Call<string>(new { type });
        public Task<bool> Authentication_CheckUserSessionAsync(Guid authenticationToken) => Call<bool>(new { authenticationToken });
        public Task Authentication_ClearProfilePictureAsync() => Call(null);
        public Task Authentication_DisableSessionTwoFactorConfigAsync() => Call(null);
        public Task Authentication_EndImpersonationAsync() => Call(null);
        public Task Authentication_EndUserSessionAsync() => Call(null);
        public Task<NORLAVEX_School> Authentication_GetAuthenticatedSchoolAsync() => Call<NORLAVEX_School>(null);
        public Task<ICollection<NORLAVEX_ProductSubscription>> Authentication_GetAuthenticatedSubscriptionsAsync() => Call<ICollection<NORLAVEX_ProductSubscription>>(null);
        public Task<ClientSystem> Authentication_GetAuthenticatedSystemAsync() => Call<ClientSystem>(null);
        public Task<string> Authentication_GetAuthenticatorURLAsync(string secret) => Call<string>(new { secret });
        public Task<ICollection<ClientSystem>> Authentication_GetClientSystemsAsync() => Call<ICollection<ClientSystem>>(null);
        public Task<ICollection<NORLAVEX_UserGroup>> Authentication_GetCurrentUserGroupsAsync() => Call<ICollection<NORLAVEX_UserGroup>>(null);
        public Task<NORLAVEX_School> Authentication_GetCurrentUserSchoolAsync() => Call<NORLAVEX_School>(null);
        public Task<PermissionSet> Authentication_GetPermissionSetAsync() => Call<PermissionSet>(null);
        public Task<SchoolTwoFactor> Authentication_GetSchoolTwoFactorSettingsAsync() => Call<SchoolTwoFactor>(null);
        /// <summary>
        /// The timeout comes back as a DateTimeOffset, which keeps its UTC offset.
        /// </summary>
        public Task<DateTimeOffset> Authentication_GetSessionTimeoutAsync() => Call<DateTimeOffset>(null);
        public Task<UserTwoFactor> Authentication_GetSessionTwoFactorConfigAsync() => Call<UserTwoFactor>(null);
        public Task<User> Authentication_GetSessionUserAsync() => Call<User>(null);
        /// <summary>
        /// The three impersonation calls identify their target in different ways: studentCode and
        /// teacherCode are strings, and userId is an int.
        /// </summary>
        public Task Authentication_ImpersonateStudentAsync(string studentCode) => Call(new { studentCode });
        public Task Authentication_ImpersonateTeacherAsync(string teacherCode) => Call(new { teacherCode });
        public Task Authentication_ImpersonateUserAsync(int userId) => Call(new { userId });
        public Task<ICollection<NORLAVEX_UserSchool>> Authentication_ListForUserAsync() => Call<ICollection<NORLAVEX_UserSchool>>(null);
        public Task<Fido2Challenge> Authentication_PasswordlessChallengeAsync() => Call<Fido2Challenge>(null);
        public Task Authentication_PasswordlessDisableAsync(string deviceName) => Call(new { deviceName });
        /// <summary>
        /// The response object is sent under the property name attestationResponse.
        /// </summary>
        public Task<CredentialMakeResult> Authentication_PasswordlessValidateAsync(Fido2Response attestationResponse) => Call<CredentialMakeResult>(new { attestationResponse });
        /// <summary>
        /// type is an int here, as in CheckTwoFactorMode and SetTwoFactorConfig.
        /// </summary>
        public Task Authentication_SendInitialSecurityCodeAsync(int type) => Call(new { type });
        public Task Authentication_SetCurrentUserSchoolAsync(int schoolId) => Call(new { schoolId });
        /// <summary>
        /// type, response and name are sent as three separate properties.
        /// </summary>
        public Task Authentication_SetTwoFactorConfigAsync(int type, string response, string name) => Call(new { type, response, name });
        public Task<bool> Authentication_ShouldVerifyAsync() => Call<bool>(null);
        /// <summary>
        /// UpdatePassword and ValidatePassword send the same PasswordValidationPackage under the
        /// name data; only ValidatePassword returns a value, a collection of int.
        /// </summary>
        public Task Authentication_UpdatePasswordAsync(PasswordValidationPackage data) => Call(new { data });
        /// <summary>
        /// The raw byte array is placed in the argument object as data.
        /// </summary>
        public Task Authentication_UpdateProfilePictureAsync(byte[] data) => Call(new { data });
        public Task<ICollection<int>> Authentication_ValidatePasswordAsync(PasswordValidationPackage data) => Call<ICollection<int>>(new { data });
        public Task<AuthenticationResponse> Authentication_VerifyAsync(AuthenticationPackage authenticationPackage) => Call<AuthenticationResponse>(new { authenticationPackage });
        public Task<AuthenticationResponse> Authentication_VerifyFido2Async(AuthenticationFido2Package authenticationFido2Package) => Call<AuthenticationResponse>(new { authenticationFido2Package });
    }
}
