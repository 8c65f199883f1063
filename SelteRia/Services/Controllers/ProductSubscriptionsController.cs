/*
 * Exposes product subscription endpoints that forward body values to ProductSubscriptionData along
 * with RequestorId. Listing and counting are scoped by SchoolId, single-item calls work by
 * productSubscriptionId alone, and batch calls take arrays of subscriptions or ids.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class ProductSubscriptionsController : ServiceController
    {
        public Task<IEnumerable<NORLAVEX_ProductSubscription>> ListAll() => ProductSubscriptionData.GetProductSubscriptionList(SchoolId, RequestorId);

        public Task<int> Count() => ProductSubscriptionData.GetProductSubscriptionCount(SchoolId, RequestorId);

        /// <summary>
        /// This takes no SchoolId, unlike ListAll and Count, so the list depends only on
        /// RequestorId.
        /// </summary>
        public Task<IEnumerable<NORLAVEX_ProductSubscription>> Expiring() => ProductSubscriptionData.GetExpiringProductSubscriptionList(RequestorId);

        public Task<NORLAVEX_ProductSubscription> Get([FromBody] JObject body) => ProductSubscriptionData.GetProductSubscription(body.Arg<int>("productSubscriptionId"), RequestorId);

        /// <summary>
        /// This reads clientSystemId from the body rather than using the ClientSystemId property
        /// that QueryFiltersController uses.
        /// </summary>
        public NORLAVEX_ProductSubscription New([FromBody] JObject body) => ProductSubscriptionData.GetNewProductSubscription(SchoolId, RequestorId, body.Arg<int>("clientSystemId"));

        public Task<IEnumerable<NORLAVEX_ProductSubscription>> Add([FromBody] JObject body) =>
            ProductSubscriptionData.AddProductSubscription(body.Arg<NORLAVEX_ProductSubscription[]>("productSubscriptions"), SchoolId, RequestorId);

        public Task<IEnumerable<NORLAVEX_ProductSubscription>> Update([FromBody] JObject body) =>
            ProductSubscriptionData.UpdateProductSubscription(body.Arg<NORLAVEX_ProductSubscription[]>("productSubscriptions"), RequestorId);

        public Task Delete([FromBody] JObject body) => ProductSubscriptionData.DeleteProductSubscription(body.Arg<int>("productSubscriptionId"), RequestorId);

        /// <summary>
        /// This calls the same DeleteProductSubscription name as Delete but with an int array, so
        /// the overload is chosen by argument type. RestoreAll instead calls the plural
        /// RestoreProductSubscriptions.
        /// </summary>
        public Task DeleteAll([FromBody] JObject body) => ProductSubscriptionData.DeleteProductSubscription(body.Arg<int[]>("productSubscriptionIds"), RequestorId);

        public Task Recycle([FromBody] JObject body) => ProductSubscriptionData.RecycleProductSubscription(body.Arg<int>("productSubscriptionId"), RequestorId);

        public Task Restore([FromBody] JObject body) => ProductSubscriptionData.RestoreProductSubscription(body.Arg<int>("productSubscriptionId"), RequestorId);

        public Task RestoreAll([FromBody] JObject body) => ProductSubscriptionData.RestoreProductSubscriptions(body.Arg<int[]>("productSubscriptionIds"), RequestorId);
    }
}
