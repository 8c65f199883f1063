/*
 * Signs users in and out of the web app, using either SAML single sign-on or a username and
 * password form, depending on the "AuthenticationMode" setting. ProcessAuthenticationMode reads a
 * SAML response from the request, redirects to the identity provider, or passes form credentials
 * to Login. Each successful sign-in ends in ProcessLogin, which gathers claims inside an auth
 * context, gives them to the resolved IIdentityProvider and works out a relative redirect.
 * ReprocessLogin rebuilds the claims from a token already held in the session, and Logout has the
 * same SAML or Forms split as sign-in. Every method reads the current request through
 * SessionAccess.CurrentContext and returns a redirect path, or null when there is none.
 */
using System.Linq;
using Microsoft.AspNetCore.Builder;
using ZenvaFen.Dependency;
using BrataZo.Client;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Collections.Generic;
using ZenvaFen.Security.SAML;
using ZenvaFen.Session;
using ZenvaFen.Settings;
using System.Net;
using ZenvaFen.Integration;
using ZenvaFen;
using Settings = ZenvaFen.Settings.Settings;
using Authentication = BrataZo.Client.Authentication;
using Integrations = ZenvaFen.Integration.Integrations;

namespace BrataZo.AppLogic
{
    /// <summary>
    /// Holds only static methods and no fields, so all per-user state goes through SessionAccess
    /// and the resolved identity provider.
    /// </summary>
    public class UserSessionManagement
    {
        #region "Authentication/Session Processing Methods"
        /// <summary>
        /// When customResponse is given, it replaces both full-path arguments passed to
        /// SamlHelper.AuthenticationPath.
        /// </summary>
        public static async Task<string> ProcessAuthenticationMode(string applicationName, string customResponse = null)
        {
            // The setting defaults to "Forms", so any value other than exactly "TDS" takes the
            // password branch.
            if (Settings.GetSetting("AuthenticationMode", "Forms") == "TDS")
            {
                //Do SAML Login
                string response = null;
                bool compressed = false;
                // A posted form wins over the query string, and the Compressed flag is read only
                // from the same source as the response; if it is missing, or is anything other
                // than "true" in any case, the flag is false.
                if (SessionAccess.CurrentContext.Request.HasFormContentType && SessionAccess.CurrentContext.Request.Form.ContainsKey("SAMLResponse"))
                {
                    compressed = SessionAccess.CurrentContext.Request.Form.Keys.Contains("Compressed") ? SessionAccess.CurrentContext.Request.Form["Compressed"].ToString().ToLower() == "true" : false;
                    response = (string)SessionAccess.CurrentContext.Request.Form["SAMLResponse"];
                }
                else if (SessionAccess.CurrentContext.Request.Query.ContainsKey("SAMLResponse"))
                {
                    compressed = SessionAccess.CurrentContext.Request.Query.Keys.Contains("Compressed") ? SessionAccess.CurrentContext.Request.Query["Compressed"].ToString().ToLower() == "true" : false;
                    response = (string)SessionAccess.CurrentContext.Request.Query["SAMLResponse"];
                }

                if (response != null)
                {
                    // The configured fingerprint is passed together with the raw response and the
                    // compression flag.
                    var digest = SamlHelper.GetAuthenticationResponseDigest(response, Settings.GetSetting("SAMLFingerprint", ""), compressed);
                    // The TDS_SessionID attribute becomes the session token; if the attribute is
                    // missing, FirstOrDefault yields null and the Guid constructor throws, and a
                    // malformed value throws a FormatException.
                    return await ProcessLogin(new Guid(digest.Attributes.Where(p => p.Name.Equals("TDS_SessionID")).Select(p => p.Value).FirstOrDefault()));
                }
                else
                {
                    // The existing session is cleared before the redirect to the identity provider
                    // is built; SSOReauth is true only when the query value is exactly "true".
                    SessionAccess.Clear();
                    return SamlHelper.AuthenticationPath(
                        customResponse ?? SessionAccess.CurrentContext.Request.GetFullPath(),
                        Guid.NewGuid().ToString(),
                        customResponse ?? SessionAccess.CurrentContext.Request.GetFullPath(true),
                        ZenvaFen.Security.Security.GetAuthenticationPath(SessionAccess.CurrentContext) + "/Authenticate/" + Settings.GetSetting("SystemToken", ""),
                        Integrations.ExtractRequestDomain(SessionAccess.CurrentContext.Request) ?? "",
                        SessionAccess.CurrentContext.Request.Query["SSOReauth"].FirstOrDefault() == "true"
                    );
                }
            }
            else if (SessionAccess.CurrentContext.Request.HasFormContentType)
            {
                //Do Password Login
                return await Login((string)SessionAccess.CurrentContext.Request.Form["txtUsername"], (string)SessionAccess.CurrentContext.Request.Form["txtPassword"]);
            }

            // Reached when the mode is Forms and the request carries no form content.
            return null;
        }

        /// <summary>
        /// Returns ProcessLogin's redirect on success; every non-success outcome listed in the
        /// switch throws UnauthorizedAccessException, while a null response or an unlisted response
        /// type leaves responseMsg empty and returns null.
        /// </summary>
        public static async Task<string> Login(string userName, string password)
        {
            var responseMsg = string.Empty;

            // ProcessLogin runs inside this try, so its failures are also turned into the
            // "connecting to TDS" message and then the UnauthorizedAccessException.
            try
            {
                var response = await Authentication.AuthenticateUser(userName, password);

                if (response != null)
                {
                    switch (response.Response)
                    {
                        case BrataZo.Services.ResponseType.Success:
                            return await UserSessionManagement.ProcessLogin(response.SessionIdentifier);

                        case BrataZo.Services.ResponseType.IncorrectUsernamePassword:
                            responseMsg = "The username or password entered was invalid";
                            break;

                        case BrataZo.Services.ResponseType.AccountDeactivated:
                            responseMsg = "Your account has been deactivated or removed from the system";
                            break;

                        case BrataZo.Services.ResponseType.NoSystemAccess:
                            responseMsg = "You were authenticated successfully but do not have access to this system";
                            break;

                        case BrataZo.Services.ResponseType.Unset:
                            responseMsg = "An unknown error occurred";
                            break;
                    }
                }
            }
            catch (Exception)
            {
                responseMsg = "An error occurred connecting to TDS";
            }

            if (responseMsg.Length > 0)
            {
                throw new UnauthorizedAccessException();
            }

            return null;
        }

        /// <summary>
        /// The claim lookups run inside CallInAuthContext for authToken; if an ISessionInitialiser
        /// is registered, its claims are appended, and the combined set is passed to the identity
        /// provider.
        /// </summary>
        public static async Task<string> ProcessLogin(Guid authToken)
        {
            var allClaims = Enumerable.Empty<Claim>();

            await CallContext.CallInAuthContext(authToken, async () =>
            {
                allClaims = await GetUserClaims(authToken);

                var init = DependencyResolver.Resolve<ISessionInitialiser>();

                if (init != null)
                {
                    // ToList fixes the combined sequence before the callback returns and allClaims
                    // is read outside it.
                    allClaims = allClaims.Concat(await init.InitialiseSession()).ToList();
                }
            });

            await DependencyResolver.Resolve<IIdentityProvider>().AuthenticateIdentity(allClaims);

            // A missing returnUrl gives an empty string, which then falls back to "./".
            var basePath = SessionAccess.CurrentContext.Request.Query["returnUrl"].ToString();

            // A return URL is used only when it contains one of these four section segments. For
            // example, with returnUrl "Reports/Daily" and Request.Path "/", the result is
            // "./Reports/Daily".
            if (!basePath.Contains("Interface/") && !basePath.Contains("Information/") && !basePath.Contains("Processing/") && !basePath.Contains("Reports/"))
            {
                basePath = "./";
            }
            else
            {
                if (SessionAccess.CurrentContext.Request.Path != "/")
                {
                    // Every occurrence of the current request path is removed from the return URL.
                    basePath = basePath.Replace(SessionAccess.CurrentContext.Request.Path, "");
                }

                if (!basePath.StartsWith("./"))
                {
                    basePath = "./" + basePath;
                }
            }

            // The correct separator is chosen, so "./Reports/Daily?id=5" becomes
            // "./Reports/Daily?id=5&clearContext=1" and "./" becomes "./?clearContext=1".
            if (basePath.Contains("?"))
            {
                basePath += "&clearContext=1";
            }
            else
            {
                basePath += "?clearContext=1";
            }

            return basePath;
        }

        /// <summary>
        /// Sends the user to "./Login" unless a token is found in the session or in the claims; on
        /// success it returns null, meaning the caller does not redirect.
        /// </summary>
        public static async Task<string> ReprocessLogin()
        {
            if (string.IsNullOrEmpty(SessionAccess.Get("TDSAuthorization")?.ToString()) && string.IsNullOrEmpty(SessionAccess.GetClaim("TDSAuthorization")))
            {
                return "./Login";
            }

            var allClaims = Enumerable.Empty<Claim>();
            // Takes the token from the session rather than from a fresh SAML or password exchange,
            // then builds the claims the same way ProcessLogin does.
            var authToken = SessionAccess.GetTDSAuthorization();

            await CallContext.CallInAuthContext(authToken, async () =>
            {
                allClaims = await GetUserClaims(authToken);

                var init = DependencyResolver.Resolve<ISessionInitialiser>();

                if (init != null)
                {
                    allClaims = allClaims.Concat(await init.InitialiseSession()).ToList();
                }
            });

            await DependencyResolver.Resolve<IIdentityProvider>().AuthenticateIdentity(allClaims);

            return null;
        }

        /// <summary>
        /// Any failure is rethrown as a new Exception with the "Error initialising session" prefix
        /// and the original as its inner exception.
        /// </summary>
        private static async Task<List<Claim>> GetUserClaims(Guid authToken)
        {
            var result = new List<Claim>();

            try
            {
                var school = await Authentication.GetCurrentUserSchool();
                var sessionUser = await Authentication.GetSessionUser();
                var permissions = await Authentication.GetPermissionSet();
                int timeout = 30;

                // A failed TryParse writes 0 to timeout, so the value is set back to 30; a missing
                // or non-numeric setting therefore gives 30.
                if (!int.TryParse(await BrataZo.Client.Settings.GetSetting("SessionTimeOut"), out timeout)) timeout = 30;
        
                result.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", sessionUser.Username));
                result.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", sessionUser.FirstName + " " + sessionUser.LastName));
                result.Add(new Claim("UserID", sessionUser.ID.ToString()));
                result.Add(new Claim("SchoolID", school.ID.ToString()));
                result.Add(new Claim("SchoolName", school.Name));
                result.Add(new Claim("SessionTimeout", timeout.ToString()));
                result.Add(new Claim("IsSystemAdmin", permissions.IsSystemAdmin.ToString()));
                result.Add(new Claim("IsSupport", permissions.IsSupport.ToString()));
                // Storing the token as a claim lets ReprocessLogin's GetClaim check find it later.
                result.Add(new Claim("TDSAuthorization", authToken.ToString()));

                // The session is cleared only after every lookup has succeeded; if any lookup
                // throws, the session is left as it was.
                SessionAccess.Clear();
            }
            catch (Exception ex)
            {
                throw new Exception("Error initialising session: " + ex.Message, ex);
            }

            return result;
        }

        /// <summary>
        /// In TDS mode, a SAMLResponse on the request ends the session locally; otherwise the
        /// method returns a URL carrying a SAML logout request for the current user.
        /// </summary>
        public static async Task<string> Logout()
        {
            if (Settings.GetSetting("AuthenticationMode", "Forms") == "TDS")
            {
                //Do SAML Logout
                string response = null;

                if (SessionAccess.CurrentContext.Request.HasFormContentType && SessionAccess.CurrentContext.Request.Form.ContainsKey("SAMLResponse"))
                {
                    response = (string)SessionAccess.CurrentContext.Request.Form["SAMLResponse"];
                }
                else if (SessionAccess.CurrentContext.Request.Query.ContainsKey("SAMLResponse"))
                {
                    response = (string)SessionAccess.CurrentContext.Request.Query["SAMLResponse"];
                }

                if (response != null)
                {
                    return await CompleteLogout();
                }
                else
                {
                    string domain = Integrations.ExtractRequestDomain(SessionAccess.CurrentContext.Request) ?? "";
                    // SystemToken is upper-cased here, but the login path in
                    // ProcessAuthenticationMode uses it as stored.
                    string logoutPath = ZenvaFen.Security.Security.GetAuthenticationPath(SessionAccess.CurrentContext) + "/Logout/" + Settings.GetSetting("SystemToken", "").ToUpper();
                    string request = SamlHelper.GetLogoutRequest(SessionAccess.CurrentContext.Request.GetFullPath(), Guid.NewGuid().ToString(), logoutPath, SessionAccess.CurrentContext.User.Identity.Name);
                    
                    // Dots are removed from the domain before encoding, so "a.b.c" becomes "abc";
                    // the true argument to Base64Encode goes with Compressed=true in the query.
                    return $"{logoutPath}?Compressed=true&RelayState=token&Domain={WebUtility.UrlEncode(domain.Replace(".", ""))}&SAMLRequest={WebUtility.UrlEncode(SamlHelper.Base64Encode(request, true))}";
                }
            }

            // Forms mode has no identity-provider round trip and signs out immediately.
            return await CompleteLogout();
        }

        /// <summary>
        /// The identity is deauthenticated before the session is cleared, and the user is then sent
        /// to the site root "./".
        /// </summary>
        public static async Task<string> CompleteLogout()
        {
            await DependencyResolver.Resolve<IIdentityProvider>().DeauthenticateIdentity();
            SessionAccess.Clear();
            return "./";
        }
        #endregion
    }
}
