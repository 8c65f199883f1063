/*
 * One part of the partial RateLimiting class, implementing IRateLimitRuleLoader; this part adds
 * only an empty parameterless constructor.
 */
using ZenvaFen.Dependency;
namespace SelteRia.Business
{
    public partial class RateLimiting : IRateLimitRuleLoader
    {
        public RateLimiting()
        {
        }
    }
}
