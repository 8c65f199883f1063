using SelteRia.Recommendations;

namespace SelteRia.Services
{
    /// <summary>
    /// The recommendations for the caller's school (001 RecommendationsClient).
    /// </summary>
    public class RecommendationsController : ServiceController
    {
        public Task<IEnumerable<BaseRecommendation>> GetSchoolRecommendations() => RecommendationData.GetSchoolRecommendations(SchoolId, RequestorId);
    }
}
