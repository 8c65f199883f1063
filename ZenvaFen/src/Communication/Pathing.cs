using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using ZenvaFen.Integration;
using ZenvaFen.Session;
using ZenvaFen.Settings;

namespace ZenvaFen.Communication
{
    public class Pathing
    {
        /// <summary>
        /// Get the path from the configuration file, replacing the [domain] placeholder
        /// with the domain of the current request
        /// </summary>
        /// <returns></returns>
        public static string ProcessConfigurationPath(string pathConfigurationName)
        {
            // A missing setting gives an empty path.
            string path = Settings.Settings.GetSetting(pathConfigurationName, "");
            // With no domain, the [domain] placeholder is just removed.
            string domain = Integrations.ExtractRequestDomain(SessionAccess.CurrentContext.Request, null) ?? "";
            path = path.Replace("[domain]", domain.Length > 0 ? domain : "")
                       .Replace("http://.", "http://")
                       .Replace("https://.", "https://");
            return path;
        }
    }
}
