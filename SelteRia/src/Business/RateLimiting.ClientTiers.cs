/*
 * Maps each client system's identification and authentication tokens to its rate-limit tier,
 * querying the primary database afresh on every call.
 */
using System.Collections.Generic;
using ZenvaFen.Dependency;
using Microsoft.AspNetCore.Http;
using System.Linq;
namespace SelteRia.Business
{
    public partial class RateLimiting:IRateLimitRuleLoader
    {
        public IDictionary<string, string> GetClientTiers()
        {
            Dictionary<string, string> query = null;
            using (DBData.Primary.TDSContext context = new DBData.Primary.TDSContext(ZenvaFen.Settings.Settings.GetSetting("PrimaryDatabaseName", ""), false, false))
            {
                // Union drops identical token-tier pairs, but ToDictionary throws if one token
                // string appears with two different tiers.
                query = context.RateLimitings
                    .Join(context.ClientSystems, a => a.ClientSystemID, b => b.ID, (a, b) => new { ID = b.IdentificationToken, Tier = a.Tier })
                    .Union(context.RateLimitings
                    .Join(context.ClientSystems, a => a.ClientSystemID, b => b.ID, (a, b) => new { ID = b.AuthenticationToken, Tier = a.Tier }))
                    .ToDictionary(a => a.ID.ToString(), a => a.Tier);
            }
            // ToDictionary ran inside the using block, so the dictionary is fully built before the
            // context is disposed.
            return query;
        }
    }
}
