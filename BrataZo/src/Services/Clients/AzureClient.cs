// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Every read here returns AuthResponse; the two accessToken calls pass the token itself as a
    /// plain string property.
    /// </summary>
    public class AzureClient : ServiceClientBase
    {
        public AzureClient() : base("Azure") { }

        public Task<AuthResponse> Azure_GetAzureADAPPSettingsAsync() => Call<AuthResponse>(null);
        public Task<AuthResponse> Azure_GetAzureADAccessTokenAsync(AzureAuthenticationDetails details) => Call<AuthResponse>(new { details });
        public Task<AuthResponse> Azure_GetAzureADProfilePropertiesAsync(string accessToken) => Call<AuthResponse>(new { accessToken });
        public Task<AuthResponse> Azure_GetAzureADUserGroupsAsync(string accessToken) => Call<AuthResponse>(new { accessToken });
        /// <summary>
        /// The full connection string is placed in the argument object, and the result is a bool.
        /// </summary>
        public Task<bool> Azure_ValidateCustomAzureStorageAsync(string connectionString) => Call<bool>(new { connectionString });
    }
}
