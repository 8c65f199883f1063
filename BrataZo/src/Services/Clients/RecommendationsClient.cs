// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    public class RecommendationsClient : ServiceClientBase
    {
        public RecommendationsClient() : base("Recommendations") { }

        public Task<ICollection<BaseRecommendation>> Recommendations_GetSchoolRecommendationsAsync() => Call<ICollection<BaseRecommendation>>(null);
    }
}
