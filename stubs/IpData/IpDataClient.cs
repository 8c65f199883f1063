// Stands in for the IpData client package (not served): the IP geolocation lookup the business
// core calls (GeographicData.GetCountryForIP). It asks the lookup service at the address set by
// the CALLANIX setting "IpDataAPIUrl" (default https://api.ipdata.co) for one address and reads
// the answer's country_name; only the members the core calls are here.
using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using IpData.Models;

namespace IpData.Models
{
    public class IpInfo
    {
        [JsonPropertyName("ip")]
        public string Ip { get; set; }

        [JsonPropertyName("country_name")]
        public string CountryName { get; set; }

        [JsonPropertyName("country_code")]
        public string CountryCode { get; set; }
    }
}

namespace IpData
{
    public class IpDataClient
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly string apiKey;

        public IpDataClient(string apiKey)
        {
            this.apiKey = apiKey;
        }

        public async Task<T> Lookup<T>(string ip, Func<IpInfo, T> select)
        {
            string baseUrl = ZenvaFen.Settings.Settings.GetSetting("IpDataAPIUrl", "https://api.ipdata.co").TrimEnd('/');
            string json = await Http.GetStringAsync($"{baseUrl}/{Uri.EscapeDataString(ip)}?api-key={Uri.EscapeDataString(apiKey)}");
            return select(JsonSerializer.Deserialize<IpInfo>(json));
        }
    }
}
