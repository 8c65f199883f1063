using System;
using UAParser;

namespace ZenvaFen.Foundation
{
    /// <summary>
    /// The browser named by a request's User-Agent header, for access logs.
    /// </summary>
    public static class ClientBrowser
    {
        public static string FromUserAgent(string userAgent)
        {
            if (string.IsNullOrEmpty(userAgent)) return "Unknown";
            var ua = Parser.GetDefault().ParseUserAgent(userAgent);
            return string.IsNullOrEmpty(ua.Major) ? ua.Family : $"{ua.Family} {ua.Major}";
        }
    }

    /// <summary>
    /// The operating system of a request: the client hints (Sec-CH-UA-Platform, -Platform-Version, -Mobile)
    /// where the browser sends them, else the User-Agent header.
    /// </summary>
    public static class OperatingSystem
    {
        public static string FromUserAgent(bool? mobile, string platformHint, Version platformVersion, string userAgent)
        {
            if (!string.IsNullOrEmpty(platformHint))
            {
                var name = platformVersion == null ? platformHint : $"{platformHint} {platformVersion}";
                return mobile == true ? $"{name} (mobile)" : name;
            }
            if (string.IsNullOrEmpty(userAgent)) return "Unknown";
            var os = Parser.GetDefault().ParseOS(userAgent);
            return string.IsNullOrEmpty(os.Major) ? os.Family : $"{os.Family} {os.Major}";
        }
    }
}
