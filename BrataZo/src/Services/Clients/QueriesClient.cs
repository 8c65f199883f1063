// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Queries are sent and returned one at a time rather than as collections.
    /// </summary>
    public class QueriesClient : ServiceClientBase
    {
        public QueriesClient() : base("Queries") { }

        /// <summary>
        /// Both the argument and the result are a single TDS_Query.
        /// </summary>
        public Task<TDS_Query> Queries_AddAsync(TDS_Query query) => Call<TDS_Query>(new { query });
        public Task<TDS_Query> Queries_GetAsync(int queryId) => Call<TDS_Query>(new { queryId });
        /// <summary>
        /// Passes null; nothing from the caller shapes the returned query.
        /// </summary>
        public Task<TDS_Query> Queries_GetNewAsync() => Call<TDS_Query>(null);
        public Task<ICollection<TDS_Query>> Queries_ListAsync() => Call<ICollection<TDS_Query>>(null);
    }
}
