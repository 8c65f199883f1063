// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Shares the query client's add, get, get-new and list pattern, but for TDS_QueryFilter.
    /// </summary>
    public class QueryFiltersClient : ServiceClientBase
    {
        public QueryFiltersClient() : base("QueryFilters") { }

        /// <summary>
        /// The parameter, and so the payload member, is named query even though it holds a
        /// TDS_QueryFilter.
        /// </summary>
        public Task<TDS_QueryFilter> QueryFilters_AddAsync(TDS_QueryFilter query) => Call<TDS_QueryFilter>(new { query });
        /// <summary>
        /// The key member is queryId, matching the query client's get.
        /// </summary>
        public Task<TDS_QueryFilter> QueryFilters_GetAsync(int queryId) => Call<TDS_QueryFilter>(new { queryId });
        public Task<TDS_QueryFilter> QueryFilters_GetNewAsync() => Call<TDS_QueryFilter>(null);
        /// <summary>
        /// Nested string collections, with no argument sent.
        /// </summary>
        public Task<ICollection<ICollection<string>>> QueryFilters_GetQueryTagListAsync() => Call<ICollection<ICollection<string>>>(null);
        public Task<ICollection<TDS_QueryFilter>> QueryFilters_ListAsync() => Call<ICollection<TDS_QueryFilter>>(null);
        /// <summary>
        /// Sends only actionId and returns no result.
        /// </summary>
        public Task QueryFilters_ProcessAlertActionAsync(int actionId) => Call(new { actionId });
    }
}
