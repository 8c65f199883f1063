/*
 * When the DomainRouting setting is on, a request host absent from the comma-separated
 * DefaultDomains list is returned with every occurrence of the CustomDomainsSuffix text removed.
 * In all other cases defaultValue comes back, which is null unless a value is given.
 */
using Microsoft.AspNetCore.Http;
using System.Linq;
using ZenvaFen.Settings;

namespace ZenvaFen.Integration;

public class Integrations
{
    public static string ExtractRequestDomain(HttpRequest request, string defaultValue = null)
    {
        // if domain routing is enabled
        if (Settings.Settings.GetSetting("DomainRouting", false))
        {
            string host = request.Host.Host;
            string[] defaultDomains = ZenvaFen.Settings.Settings.GetSetting("DefaultDomains", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (!defaultDomains.Contains(host))
                return host.Replace(Settings.Settings.GetSetting("CustomDomainsSuffix", ".portal.example"), "");
        }


        return defaultValue;
    }
}
