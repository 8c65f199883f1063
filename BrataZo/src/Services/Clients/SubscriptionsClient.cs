// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Holds no state beyond the name "Subscriptions". Subscriptions are added and updated in
    /// batches but deleted and fetched one itemId at a time.
    /// </summary>
    public class SubscriptionsClient : ServiceClientBase
    {
        public SubscriptionsClient() : base("Subscriptions") { }

        public Task<ICollection<Subscription>> Subscriptions_AddAsync(IEnumerable<Subscription> items) => Call<ICollection<Subscription>>(new { items });
        public Task<int> Subscriptions_CountAsync() => Call<int>(null);
        /// <summary>
        /// Deletes exactly one subscription per call; this client offers no batch delete.
        /// </summary>
        public Task Subscriptions_DeleteAsync(int itemId) => Call(new { itemId });
        public Task<Subscription> Subscriptions_GetAsync(int itemId) => Call<Subscription>(new { itemId });
        public Task<ICollection<Subscription>> Subscriptions_ListAsync() => Call<ICollection<Subscription>>(null);
        /// <summary>
        /// Returns SystemLogEntry items for a subscription rather than Subscription objects.
        /// </summary>
        public Task<ICollection<SystemLogEntry>> Subscriptions_ReadAsync(int itemId) => Call<ICollection<SystemLogEntry>>(new { itemId });
        /// <summary>
        /// Adds pageSize but no page index, so no paging position is part of the argument object.
        /// </summary>
        public Task<ICollection<SystemLogEntry>> Subscriptions_ReadPageAsync(int itemId, int pageSize) => Call<ICollection<SystemLogEntry>>(new { itemId, pageSize });
        public Task<ICollection<Subscription>> Subscriptions_UpdateAsync(IEnumerable<Subscription> items) => Call<ICollection<Subscription>>(new { items });
    }
}
