/*
 * Collects every recommendation for one school. After the access check, reflection finds each
 * concrete BaseRecommendation subclass in its assembly, and each one is built and tested against
 * one shared database context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Primary;

namespace SelteRia.Recommendations
{
    public class RecommendationData
    {
        public static async Task<IEnumerable<BaseRecommendation>> GetSchoolRecommendations(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            IEnumerable<BaseRecommendation> recommendationTypes
                = System.Reflection.Assembly.GetAssembly(typeof(BaseRecommendation)).GetTypes().Where(a => a.IsClass && !a.IsAbstract && a.IsSubclassOf(typeof(BaseRecommendation)))
                .Select(a => (BaseRecommendation)Activator.CreateInstance(a));
            var result = new List<BaseRecommendation>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The Select is deferred, so fresh instances are built here on each call. The
                // checks run one at a time because a single context can't run queries
                // concurrently. Items that are not recommended are kept in the result.
                foreach (BaseRecommendation recommendation in recommendationTypes)
                {
                    recommendation.IsRecommended = await recommendation.GetIsRecommended(db, schoolId);
                    result.Add(recommendation);
                }
            }

            return result;
        }
    }
}
