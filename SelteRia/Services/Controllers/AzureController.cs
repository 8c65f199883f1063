/*
 * Passes Azure AD sign-in steps to GraphData: the app settings, the exchange of an auth code for
 * an access token, and reads of profile properties and groups with that token. It also checks a
 * school's custom Azure storage connection string.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;
using SelteRia.Model.Graph;

namespace SelteRia.Services
{
    public class AzureController : ServiceController
    {
        public AuthResponse GetAzureADAPPSettings() => GraphData.GetAzureADAPPSettings();

        public Task<AuthResponse> GetAzureADAccessToken([FromBody] JObject body) => GetAccessToken(body.Arg<AzureAuthenticationDetails>("details"));

        /// <summary>
        /// Unpacks the details object into its AuthCode, RedirectUri and Scope for
        /// GraphData.GetAccessToken.
        /// </summary>
        private static Task<AuthResponse> GetAccessToken(AzureAuthenticationDetails details) => GraphData.GetAccessToken(details.AuthCode, details.RedirectUri, details.Scope);

        public Task<AuthResponse> GetAzureADProfileProperties([FromBody] JObject body) => GraphData.GetAzureADProfileProperties(body.Arg<string>("accessToken"));

        public Task<AuthResponse> GetAzureADUserGroups([FromBody] JObject body) => GraphData.GetAzureADUserGroups(body.Arg<string>("accessToken"));

        public Task<bool> ValidateCustomAzureStorage([FromBody] JObject body) => LogArchiving.ValidateCustomAzureStorage(body.Arg<string>("connectionString"), SchoolId);
    }
}
