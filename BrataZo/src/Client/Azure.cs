/*
 * Wraps the Azure service client in static async methods: each opens a ServicesClient<AzureClient>
 * in a using block, awaits one service call and returns its result once the wrapper is disposed.
 * ValidateCustomAzureStorage checks a connection string, and the other methods return AuthResponse
 * objects for Azure AD token, app settings, profile and group lookups.
 */
using System;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class Azure
    {
        public static async Task<Boolean> ValidateCustomAzureStorage(string connectionString)
        {
            var result = false;
            using (var client = new ServicesClient<AzureClient>())
            {
                result = await client.GetClient().Azure_ValidateCustomAzureStorageAsync(connectionString);
            }
            return result;
        }

        public static async Task<AuthResponse> GetAzureADAccessToken(string authCode, string redirectUri = null, string scope = null)
        {
            AuthResponse result;
            // redirectUri and scope default to null and are copied into the details as given, so
            // omitting them sends null.
            var details = new AzureAuthenticationDetails { AuthCode = authCode, RedirectUri = redirectUri, Scope = scope };
            using (var client = new ServicesClient<AzureClient>())
            {
                result = await client.GetClient().Azure_GetAzureADAccessTokenAsync(details);
            }
            return result;
        }

        public static async Task<AuthResponse> GetAzureADAPPSettings()
        {
            // The new AuthResponse is replaced by the service result; a failed call throws instead
            // of returning it.
            var result = new AuthResponse();
            using (var client = new ServicesClient<AzureClient>())
            {
                result = await client.GetClient().Azure_GetAzureADAPPSettingsAsync();
            }
            return result;
        }

        public static async Task<AuthResponse> GetAzureADProfileProperties(string accessToken)
        {
            var result = new AuthResponse();
            using (var client = new ServicesClient<AzureClient>())
            {
                result = await client.GetClient().Azure_GetAzureADProfilePropertiesAsync(accessToken);
            }
            return result;
        }

        public static async Task<AuthResponse> GetAzureADUserGroups(string accessToken)
        {
            var result = new AuthResponse();
            using (var client = new ServicesClient<AzureClient>())
            {
                result = await client.GetClient().Azure_GetAzureADUserGroupsAsync(accessToken);
            }
            return result;
        }
    }
}
