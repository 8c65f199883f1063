// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    public class LISSResolutionsClient : ServiceClientBase
    {
        public LISSResolutionsClient() : base("LISSResolutions") { }

        /// <summary>
        /// Delete takes a long id, while List and Update identify the consumption by an int.
        /// </summary>
        public Task LISSResolutions_LISSResolutionRuleDeleteAsync(long id) => Call(new { id });
        public Task<ICollection<LISSResolutionRule>> LISSResolutions_LISSResolutionRuleListAsync(int lissConsumptionId) => Call<ICollection<LISSResolutionRule>>(new { lissConsumptionId });
        /// <summary>
        /// Update sends the consumption id under the property name consumptionId, whereas List
        /// sends lissConsumptionId. Each name comes from its own method's parameter.
        /// </summary>
        public Task<ICollection<LISSResolutionRule>> LISSResolutions_LISSResolutionRuleUpdateAsync(int consumptionId, IEnumerable<LISSResolutionRule> items) => Call<ICollection<LISSResolutionRule>>(new { consumptionId, items });
    }
}
