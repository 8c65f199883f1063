// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Single-id and bulk forms exist side by side: the bulk calls send one member holding every
    /// id, the single ones send productSubscriptionId.
    /// </summary>
    public class ProductSubscriptionsClient : ServiceClientBase
    {
        /// <summary>
        /// All subscription operations share this base name.
        /// </summary>
        public ProductSubscriptionsClient() : base("ProductSubscriptions") { }

        /// <summary>
        /// The payload member is named productSubscriptions, taken from the parameter name.
        /// </summary>
        public Task<ICollection<TDS_ProductSubscription>> ProductSubscriptions_AddAsync(IEnumerable<TDS_ProductSubscription> productSubscriptions) => Call<ICollection<TDS_ProductSubscription>>(new { productSubscriptions });
        /// <summary>
        /// No argument object is passed.
        /// </summary>
        public Task<int> ProductSubscriptions_CountAsync() => Call<int>(null);
        /// <summary>
        /// All ids go in one call as member productSubscriptionIds, instead of one call per id
        /// through the single delete.
        /// </summary>
        public Task ProductSubscriptions_DeleteAllAsync(IEnumerable<int> productSubscriptionIds) => Call(new { productSubscriptionIds });
        public Task ProductSubscriptions_DeleteAsync(int productSubscriptionId) => Call(new { productSubscriptionId });
        /// <summary>
        /// Takes no argument, so the caller has no say over which subscriptions make up the result.
        /// </summary>
        public Task<ICollection<TDS_ProductSubscription>> ProductSubscriptions_ExpiringAsync() => Call<ICollection<TDS_ProductSubscription>>(null);
        public Task<TDS_ProductSubscription> ProductSubscriptions_GetAsync(int productSubscriptionId) => Call<TDS_ProductSubscription>(new { productSubscriptionId });
        public Task<ICollection<TDS_ProductSubscription>> ProductSubscriptions_ListAllAsync() => Call<ICollection<TDS_ProductSubscription>>(null);
        /// <summary>
        /// Sends clientSystemId, unlike the argument-free New calls in other clients.
        /// </summary>
        public Task<TDS_ProductSubscription> ProductSubscriptions_NewAsync(int clientSystemId) => Call<TDS_ProductSubscription>(new { clientSystemId });
        public Task ProductSubscriptions_RecycleAsync(int productSubscriptionId) => Call(new { productSubscriptionId });
        /// <summary>
        /// Bulk counterpart of the single restore below, with the same plural member name as the
        /// bulk delete.
        /// </summary>
        public Task ProductSubscriptions_RestoreAllAsync(IEnumerable<int> productSubscriptionIds) => Call(new { productSubscriptionIds });
        public Task ProductSubscriptions_RestoreAsync(int productSubscriptionId) => Call(new { productSubscriptionId });
        /// <summary>
        /// Update sends and receives the same collection element type as add.
        /// </summary>
        public Task<ICollection<TDS_ProductSubscription>> ProductSubscriptions_UpdateAsync(IEnumerable<TDS_ProductSubscription> productSubscriptions) => Call<ICollection<TDS_ProductSubscription>>(new { productSubscriptions });
    }
}
