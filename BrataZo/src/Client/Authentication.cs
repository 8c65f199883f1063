/*
 * Wraps the authentication service's client in static async methods, one per remote operation, so
 * callers await a single call and get the service's result back unchanged. Every method opens its
 * own ServicesClient<AuthenticationClient> in a using block, calls GetClient, awaits one service
 * call and lets the block dispose the wrapper after that call completes. The class holds no
 * fields, so no state is shared between calls on this side. Failures propagate to the caller,
 * except in GetSessionTimeout, which turns any exception into an empty string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class Authentication
    {
        /// <summary>
        /// Gets the authentication mode configured for NORLAVEX-App
        /// </summary>
        /// <returns></returns>
        public static async Task<AuthenticationModes> AuthenticationMode()
        {
            // The await sits inside the using block, so the wrapper is disposed only after the
            // remote call has finished, not when the task is first handed back.
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                return await client.GetClient().Authentication_AuthenticationModeAsync();
            }
        }

        /// <summary>
        /// Gets whether the user must be checked for token validity
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> ShouldVerify()
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                return await client.GetClient().Authentication_ShouldVerifyAsync();
            }
        }

        /// <summary>
        /// Authenticates an end user
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static async Task<AuthenticationResponse> AuthenticateUser(string username, string password)
        {
            // Returning after the block, rather than inside it as AuthenticationMode does, makes
            // no difference: in both forms the client is disposed before the returned task
            // completes.
            AuthenticationResponse result;
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // Username and password travel together in an AuthenticationPackage with
                // SecondFactor left unset, whereas VerifyUser fills the same package type
                // including SecondFactor.
                result = await client.GetClient().Authentication_AuthenticateUserAsync(new AuthenticationPackage { Username = username, Password = password });
            }
            return result;
        }

        /// <summary>
        /// Gets fido2 options for username
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public static async Task<AssertionOptions> AuthenticateFido2Options(string username)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // AuthenticateUserFido2 and VerifyUserFido2 take an AssertionOptions of this same
                // type and send it back to the service in an AuthenticationFido2Package alongside
                // the credential.
                return await client.GetClient().Authentication_AuthenticateFido2OptionsAsync(username);
            }
        }


        /// <summary>
        /// Gets fido2 options for current user
        /// </summary>
        /// <returns></returns>
        public static async Task<AssertionOptions> AuthenticateFido2OptionsAuthenticated()
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // Unlike AuthenticateFido2Options it sends no username, so nothing passed from
                // this side selects the user the options are built for.
                return await client.GetClient().Authentication_AuthenticateFido2OptionsAuthenticatedAsync();
            }
        }

        /// <summary>
        /// Authenticates an end user
        /// </summary>
        /// <param name="credential"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static async Task<AuthenticationResponse> AuthenticateUserFido2(string credential, AssertionOptions options)
        {
            AuthenticationResponse result;
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // The credential string and the options are forwarded unchanged; nothing here
                // checks that the options came from an earlier options call.
                result = await client.GetClient().Authentication_AuthenticateFido2Async(new AuthenticationFido2Package { Credential = credential, Options = options });
            }
            return result;
        }


        /// <summary>
        /// Sends the same package shape as AuthenticateUser with SecondFactor added, so username
        /// and password are supplied again rather than taken from anything kept by an earlier call
        /// in this class.
        /// </summary>
        public static async Task<AuthenticationResponse> VerifyUser(string username, string password, string secondFactor)
        {
            AuthenticationResponse result;
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                result = await client.GetClient().Authentication_VerifyAsync(new AuthenticationPackage {Username = username, Password = password, SecondFactor = secondFactor });
            }
            return result;
        }

        /// <summary>
        /// Fido2 counterpart of VerifyUser: credential, options and second factor go to the service
        /// in one request.
        /// </summary>
        public static async Task<AuthenticationResponse> VerifyUserFido2(string credential, AssertionOptions options, string secondFactor)
        {
            AuthenticationResponse result;
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                result = await client.GetClient().Authentication_VerifyFido2Async(new AuthenticationFido2Package { Credential = credential, Options = options, SecondFactor = secondFactor });
            }
            return result;
        }

        /// <summary>
        /// Checks the validity of a user session via the authentication token
        /// </summary>
        /// <param name="authenticationToken"></param>
        public static async Task<bool> CheckUserSession(Guid authenticationToken)
        {
            // The service's answer replaces the initial false; if the call throws, the exception
            // reaches the caller, so false is never returned to signal a failed call.
            bool result = false;

            using (var client = new ServicesClient<AuthenticationClient>())
            {
                result = await client.GetClient().Authentication_CheckUserSessionAsync(authenticationToken);
            }
            return result;
        }

        /// <summary>
        /// Gets the current session user
        /// </summary>
        public static async Task<User> GetSessionUser()
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                return await client.GetClient().Authentication_GetSessionUserAsync();
            }
        }

        public static async Task<UserTwoFactor> GetSessionTwoFactorConfig()
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                return await client.GetClient().Authentication_GetSessionTwoFactorConfigAsync();
            }
        }

        public static async Task DisableSessionTwoFactorConfig()
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                await client.GetClient().Authentication_DisableSessionTwoFactorConfigAsync();
            }
        }

        /// <summary>
        /// Gets the currently authenticated school for a user
        /// </summary>
        /// <returns>
        /// <name>NORLAVEX_School</name>
        /// </returns>
        public static async Task<NORLAVEX_School> GetAuthenticatedSchool()
        {
            NORLAVEX_School result;
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                result = await client.GetClient().Authentication_GetAuthenticatedSchoolAsync();
            }
            return result;
        }

        /// <summary>
        /// Sets the current school for an authenticated user
        /// </summary>
        public static async Task SetAuthenticatedSchool(int schoolId)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // Only the id is sent; whether it matches one of the schools returned by
                // GetCurrentUserSchools is not checked here.
                await client.GetClient().Authentication_SetCurrentUserSchoolAsync(schoolId);
            }
        }

        /// <summary>
        /// Gets the currently authenticated system for a user
        /// </summary>
        /// <returns>
        /// <name>ClientSystem</name>
        /// </returns>
        public static async Task<ClientSystem> GetAuthenticatedSystem()
        {
            ClientSystem result;
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                result = await client.GetClient().Authentication_GetAuthenticatedSystemAsync();
            }
            return result;
        }

        /// <summary>
        /// Gets the product subscriptions of the currently authenticated system
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<NORLAVEX_ProductSubscription>> GetAuthenticatedSubscriptions()
        {
            // The empty list is replaced by the service result before it is returned; a failing
            // call throws instead of yielding it.
            IEnumerable<NORLAVEX_ProductSubscription> result = new List<NORLAVEX_ProductSubscription>();
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                result = await client.GetClient().Authentication_GetAuthenticatedSubscriptionsAsync();
            }
            return result;
        }

        /// <summary>
        /// Gets the currently user school for the user
        /// </summary>
        /// <returns>
        /// <name>NORLAVEX_School</name>
        /// </returns>
        public static async Task<NORLAVEX_School> GetCurrentUserSchool()
        {
            NORLAVEX_School result;
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // Calls a different service operation than GetAuthenticatedSchool, although both
                // return NORLAVEX_School.
                result = await client.GetClient().Authentication_GetCurrentUserSchoolAsync();
            }
            return result;
        }

        /// <summary>
        /// Gets the list of all schools for the user
        /// </summary>
        /// <returns>
        /// <name>IEnumerable<NORLAVEX_UserSchool></name>
        /// </returns>
        public static async Task<IEnumerable<NORLAVEX_UserSchool>> GetCurrentUserSchools()
        {
            IEnumerable<NORLAVEX_UserSchool> result;
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // Backed by the service's ListForUser operation.
                result = await client.GetClient().Authentication_ListForUserAsync();
            }
            return result;
        }

        /// <summary>
        /// Gets the systems the user has access to
        /// </summary>
        public static async Task<IEnumerable<ClientSystem>> GetClientSystems()
        {
            // As in GetAuthenticatedSubscriptions, the initial empty list is overwritten by the
            // service result and is not returned when the call fails.
            IEnumerable<ClientSystem> result = new List<ClientSystem>();
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                result = await client.GetClient().Authentication_GetClientSystemsAsync();
            }
            return result;
        }

        /// <summary>
        /// Gets the permissions for client.
        /// </summary>
        /// <returns></returns>
        public static async Task<PermissionSet> GetPermissionSet()
        {
            PermissionSet result;
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                result = await client.GetClient().Authentication_GetPermissionSetAsync();
            }
            return result;
        }

        /// <summary>
        /// Ends the current session
        /// </summary>
        public static async Task EndUserSession()
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                await client.GetClient().Authentication_EndUserSessionAsync();
            }
        }

        public static async Task<string> GetSessionTimeout()
        {
            string result = String.Empty;
            // Unlike every other method in this class, failures are caught: any exception from
            // creating the client, the remote call or formatting yields an empty string.
            try
            {
                using (var client = new ServicesClient<AuthenticationClient>())
                {
                    // "s" is the standard sortable format string, which for a date-time value
                    // gives text such as yyyy-MM-ddTHH:mm:ss with no time zone or fractional
                    // seconds.
                    result = (await client.GetClient().Authentication_GetSessionTimeoutAsync()).ToString("s");
                }
                return result;
            } catch(Exception)
            {
                // The exception is discarded, so an empty string is the caller's only sign that
                // the lookup failed.
                return String.Empty;
            }            
        }

        public static async Task<IEnumerable<NORLAVEX_UserGroup>> GetCurrentUserGroups()
        {
            IEnumerable<NORLAVEX_UserGroup> result = new List<NORLAVEX_UserGroup>();
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                result = await client.GetClient().Authentication_GetCurrentUserGroupsAsync();
            }
            return result;
        }

        public static async Task<SchoolTwoFactor> GetSchoolTwoFactorSettings()
        {
            SchoolTwoFactor result;
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                result = await client.GetClient().Authentication_GetSchoolTwoFactorSettingsAsync();
            }
            return result;
        }

        /// <summary>
        /// The three impersonation calls identify the target by numeric user id, teacher code or
        /// student code respectively; EndImpersonation takes no argument.
        /// </summary>
        public static async Task ImpersonateUser(int userId)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                await client.GetClient().Authentication_ImpersonateUserAsync(userId);
            }
        }

        public static async Task ImpersonateTeacher(string teacherCode)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                await client.GetClient().Authentication_ImpersonateTeacherAsync(teacherCode);
            }
        }

        public static async Task ImpersonateStudent(string studentCode)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                await client.GetClient().Authentication_ImpersonateStudentAsync(studentCode);
            }
        }

        public static async Task EndImpersonation()
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                await client.GetClient().Authentication_EndImpersonationAsync();
            }
        }

        public static async Task<string> CheckTwoFactorMode(int type)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // type is passed through as a plain int, and the returned string comes straight
                // from the service.
                return await client.GetClient().Authentication_CheckTwoFactorModeAsync(type);
            }
        }

        public static async Task SendInitialSecurityCode(int type)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                await client.GetClient().Authentication_SendInitialSecurityCodeAsync(type);
            }
        }

        public static async Task CheckAuthenticatorResult(string secret, string code)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // secret and code are sent as given; GetAuthenticatorURL also takes a secret
                // string.
                await client.GetClient().Authentication_CheckAuthenticatorResultAsync(secret, code);
            }
        }

        public static async Task SetTwoFactorConfig(int type, string response)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // The third service argument is always null here, so this wrapper cannot supply
                // it.
                await client.GetClient().Authentication_SetTwoFactorConfigAsync(type, response, null);
            }
        }

        /// <summary>
        /// Returns a Fido2Challenge; PasswordlessValidate then takes a Fido2Response and returns
        /// the service's CredentialMakeResult.
        /// </summary>
        public static async Task<Fido2Challenge> PasswordlessChallenge()
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                return await client.GetClient().Authentication_PasswordlessChallengeAsync();
            }
        }

        public static async Task<CredentialMakeResult> PasswordlessValidate(Fido2Response attestationResponse)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                return await client.GetClient().Authentication_PasswordlessValidateAsync(attestationResponse);
            }
        }

        public static async Task PasswordlessDisable(string deviceName)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // The device is identified by name only.
                await client.GetClient().Authentication_PasswordlessDisableAsync(deviceName);
            }
        }

        /// <summary>
        /// List password validation errors.
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<int>> ValidatePassword(PasswordValidationPackage data)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // Takes the same PasswordValidationPackage type as UpdatePassword, so one package
                // can be validated and then submitted.
                return await client.GetClient().Authentication_ValidatePasswordAsync(data);
            }
        }

        public static async Task UpdatePassword(PasswordValidationPackage data)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                await client.GetClient().Authentication_UpdatePasswordAsync(data);
            }
        }

        public static async Task UpdateProfilePicture(byte[] data)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                // The byte array is passed through unchanged; no size or format check happens
                // here.
                await client.GetClient().Authentication_UpdateProfilePictureAsync(data);
            }
        }

        public static async Task ClearProfilePicture()
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                await client.GetClient().Authentication_ClearProfilePictureAsync();
            }
        }

        public static async Task<string> GetAuthenticatorURL(string secret)
        {
            using (var client = new ServicesClient<AuthenticationClient>())
            {
                return await client.GetClient().Authentication_GetAuthenticatorURLAsync(secret);
            }
        }
    }
}
