// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// All three calls return read-only lookups or a single field, with nothing to write back.
    /// </summary>
    public class QueryFieldsClient : ServiceClientBase
    {
        public QueryFieldsClient() : base("QueryFields") { }

        public Task<TDS_QueryField> QueryFields_GetAsync(int queryFieldId) => Call<TDS_QueryField>(new { queryFieldId });
        /// <summary>
        /// Takes no argument and returns nested string collections, the same shape as the operation
        /// list below.
        /// </summary>
        public Task<ICollection<ICollection<string>>> QueryFields_GetLogicListAsync() => Call<ICollection<ICollection<string>>>(null);
        /// <summary>
        /// Differs from the logic list only by sending dataTypeId.
        /// </summary>
        public Task<ICollection<ICollection<string>>> QueryFields_GetOperationListAsync(int dataTypeId) => Call<ICollection<ICollection<string>>>(new { dataTypeId });
    }
}
