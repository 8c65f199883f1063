/*
 * Checks a URL against the Web Risk uris:search endpoint for the MALWARE threat type and returns
 * the raw response bytes. WebRisk and Threat give the shape those bytes can be deserialized into.
 */
using ZenvaFen.Communication;
using ZenvaFen.Settings;

namespace ZenvaFen.Web
{
    public class WebRisk
    {
        public const string MALWARE = "MALWARE";
        public Threat Threat { get; set; }
    }

    public class Threat
    {
        public List<string> ThreatTypes { get; set; }
        public string ExpireTime { get; set; }
    }

    public class Urls
    {
        /// <summary>
        /// Lazy reads each setting once, on first use. Settings must therefore be configured before
        /// the first check, and later changes are not seen.
        /// </summary>
        private static Lazy<string> WebRiskPath = new Lazy<string>(() => Settings.Settings.GetSetting("WebRisk_Path", ""));
        private static Lazy<string> WebRiskKey = new Lazy<string>(() => Settings.Settings.GetSetting("WebRisk_Key", ""));

        public static async Task<byte[]> CheckSafeUrl(string url)
        {
            // Both the key and the URL are URL-encoded into the query string. An empty
            // WebRisk_Path leaves a path that starts with /v1.
            return await HttpRequest.SendRaw($"{WebRiskPath.Value}/v1/uris:search?threatTypes=MALWARE&key={System.Web.HttpUtility.UrlEncode(WebRiskKey.Value)}&uri={System.Web.HttpUtility.UrlEncode(url)}", "GET", null);
        }
    }
}
