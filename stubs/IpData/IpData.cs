// Stands in for the IpData client package, which is not served: only the members the code calls. Lookup asks an
// ipdata-style HTTP service for one field of an address (GET {IpDataAPIUrl}/{ip}/{field}?api-key={key}, plain-text
// answer); the setting IpDataAPIUrl points it at the service (a local stand-in on 127.0.0.1 in tests).
using System;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IpData.Models;

namespace IpData
{
    public class IpDataClient(string apiKey)
    {
        private static readonly HttpClient http = new();

        public async Task<string> Lookup(string ip, Expression<Func<IpInfo, object>> field)
        {
            var body = field.Body is UnaryExpression u ? u.Operand : field.Body;
            var name = Regex.Replace(((MemberExpression)body).Member.Name, "(?<=[a-z0-9])([A-Z])", "_$1").ToLowerInvariant();
            var baseUrl = ZenvaFen.Settings.Settings.GetSetting("IpDataAPIUrl", "https://api.ipdata.co").TrimEnd('/');
            using var response = await http.GetAsync($"{baseUrl}/{Uri.EscapeDataString(ip)}/{name}?api-key={Uri.EscapeDataString(apiKey)}");
            if (response.StatusCode == HttpStatusCode.Forbidden) throw new Exceptions.ForbiddenException(await response.Content.ReadAsStringAsync());
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadAsStringAsync()).Trim();
        }
    }
}

namespace IpData.Models
{
    public class IpInfo
    {
        public string CountryName { get; set; }
    }
}

namespace IpData.Exceptions
{
    public class ForbiddenException(string message) : Exception(message);
}
