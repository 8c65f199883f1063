/*
 * Lists, updates and deletes LISS resolution rules through LISSResolutionRulesData.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class LISSResolutionsController : ServiceController
    {
        /// <summary>
        /// Rule ids are read as long, while consumption ids are read as int.
        /// </summary>
        public Task LISSResolutionRuleDelete([FromBody] JObject body) => LISSResolutionRulesData.Delete(body.Arg<long>("id"), RequestorId);

        public Task<IEnumerable<LISSResolutionRule>> LISSResolutionRuleList([FromBody] JObject body) => LISSResolutionRulesData.List(body.Arg<int>("lissConsumptionId"), RequestorId);

        /// <summary>
        /// Update reads the consumption from "consumptionId", while List reads "lissConsumptionId",
        /// so a client must send different keys.
        /// </summary>
        public Task<IEnumerable<LISSResolutionRule>> LISSResolutionRuleUpdate([FromBody] JObject body) =>
            LISSResolutionRulesData.Update(body.Arg<LISSResolutionRule[]>("items"), body.Arg<int>("consumptionId"), RequestorId);
    }
}
