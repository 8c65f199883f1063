/*
 * Helpers that decide whether a request should be redirected. One compares the configured
 * SystemVersionName setting with a version the caller supplies. The other runs a session check the
 * caller supplies, for an authenticated user only. Each returns null to mean carry on, or a
 * RedirectResult otherwise.
 */
using Microsoft.AspNetCore.Mvc;
using ZenvaFen.Settings;
using System.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authentication;

namespace ZenvaFen.Session
{
    public class Authentication
    {
        public static IActionResult? TestAppVersion(string preferedVersion, string preferedPath)
        {
            var redirectPath = TestAppVersionPath(preferedVersion, preferedPath);
            if (redirectPath != null)
                return new RedirectResult(preferedPath, false);
            return null;
        }
        
        public static string? TestAppVersionPath(string preferedVersion, string preferedPath)
        {
            var sysVersion = Settings.Settings.GetSetting("SystemVersionName", "");
            // An unset setting or an empty path never redirects. For example, setting "v2" with
            // preferred "v1" and path "/old" returns "/old".
            if (sysVersion.Length > 0 && preferedPath.Length > 0)
            {
                if (sysVersion != preferedVersion)
                {
                    return preferedPath;
                }
            }
            return null;
        }

        public static async Task<IActionResult?> TestAuthenticated(HttpContext context, Func<Task> performTest)
        { 
            if (context.User.Identity.IsAuthenticated)
            {
                try
                {
                    await performTest();
                    return null;
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Error testing user session: " + ex.Message);
                    // Only exceptions whose message starts with "Unauthorised" sign the user out
                    // and clear the session. Any other failure still falls through to the root
                    // redirect.
                    if (ex.Message.StartsWith("Unauthorised"))
                    {
                        await context.SignOutAsync();
                        context.Session.Clear();
                    }
                }

            }

            // Reached when the user is not authenticated or when performTest threw.
            return new RedirectResult("~/", false);
        }
    }
}
