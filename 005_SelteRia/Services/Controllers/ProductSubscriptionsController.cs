using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class ProductSubscriptionsController : ServiceController
    {
        public Task<IEnumerable<NORLAVEX_ProductSubscription>> ListAll() => ProductSubscriptionData.GetProductSubscriptionList(SchoolId, RequestorId);
    }
}
