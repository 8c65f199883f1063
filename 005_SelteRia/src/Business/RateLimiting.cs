using static TDS_Data.Const.RateLimiting;
using static ZenvaFen.Const.RateLimiting;
using static ZenvaFen.Const.RateLimitingRuleConst;
using ZenvaFen.Dependency;
namespace SelteRia.Business
{
    /// <summary>
    /// Implements IRateLimitRuleLoader but declares no members of its own.
    /// </summary>
    public class RateLimiting : IRateLimitRuleLoader
    {
        public RateLimiting()
        {
        }
    }
}
