/*
 * Provides geography lookups from the service: state and country names, a country's numeric code,
 * the country list, the states of one country, and all states grouped by country. Each method
 * opens a ServicesClient for GeographyClient, awaits one call and disposes the client. Only
 * GetStateListAll reshapes the result. The other methods return the service data unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class Geography
    {
        public static async Task<string> GetStateName(int stateId)
        {
            var name = default(string);
            using (var client = new ServicesClient<GeographyClient>())
            {
                name = await client.GetClient().Geography_GetStateNameAsync(stateId);
            }
            return name;
        }

        public static async Task<string> GetCountryName(int countryId)
        {
            var name = default(string);
            using (var client = new ServicesClient<GeographyClient>())
            {
                name = await client.GetClient().Geography_GetCountryNameAsync(countryId);
            }
            return name;
        }
        /// <summary>
        /// Returns the service's integer code for the country. The 0 is only the starting value and
        /// is not a not-found marker produced here.
        /// </summary>
        public static async Task<int> GetCountryCode(int countryId)
        {
            var code = 0;
            using (var client = new ServicesClient<GeographyClient>())
            {
                code = await client.GetClient().Geography_GetCountryCodeAsync(countryId);
            }
            return code;
        }

        public static async Task<ICollection<TDS_Country>> GetCountryList()
        {
            var list = default(ICollection<TDS_Country>);
            using (var client = new ServicesClient<GeographyClient>())
            {
                list = await client.GetClient().Geography_GetCountryListAsync();
            }
            return list;
        }
        public static async Task<ICollection<TDS_State>> GetStateList(int countryId)
        {
            var list = default(ICollection<TDS_State>);
            using (var client = new ServicesClient<GeographyClient>())
            {
                list = await client.GetClient().Geography_GetStateListAsync(countryId);
            }
            return list;
        }

        public static async Task<Dictionary<int, ICollection<TDS_State>>> GetStateListAll()
        {
            var all = default(IDictionary<int, ICollection<TDS_State>>);
            using (var client = new ServicesClient<GeographyClient>())
            {
                // The grouped keys arrive as text and int.Parse turns them into country ids, so
                // "12" becomes 12. A non-numeric key throws FormatException. Two keys that parse
                // to the same number, such as "7" and "07", make ToDictionary throw
                // ArgumentException.
                all = (await client.GetClient().Geography_GetStateListAllAsync()).ToDictionary(a => int.Parse(a.Key), b => b.Value);
            }
            // The cast succeeds after a successful call because ToDictionary builds a Dictionary.
            // The IDictionary-typed local only holds that object until the return.
            return (Dictionary<int, ICollection<TDS_State>>)all;
        }
    }
}
