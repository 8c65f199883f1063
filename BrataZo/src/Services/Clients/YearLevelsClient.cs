// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Every call below goes through ServiceClientBase's Call, which gets the service name from the
    /// constructor.
    /// </summary>
    public class YearLevelsClient : ServiceClientBase
    {
        public YearLevelsClient() : base("YearLevels") { }

        /// <summary>
        /// The anonymous object's property names (items, ids, tdfId) are the argument names sent,
        /// so they must match what the server reads; operations without arguments pass null
        /// instead.
        /// </summary>
        public Task<ICollection<YearLevel>> YearLevels_AddAsync(IEnumerable<YearLevel> items) => Call<ICollection<YearLevel>>(new { items });
        public Task YearLevels_ArchiveAsync(IEnumerable<int> ids) => Call(new { ids });
        public Task<ICollection<YearLevel>> YearLevels_ArchivesAsync() => Call<ICollection<YearLevel>>(null);
        public Task<int> YearLevels_CountAsync() => Call<int>(null);
        public Task YearLevels_DeleteAsync(IEnumerable<int> ids) => Call(new { ids });
        public Task<TDS_ImportLog> YearLevels_ImportFromTDFAsync(int tdfId) => Call<TDS_ImportLog>(new { tdfId });
        public Task<ICollection<YearLevel>> YearLevels_ListAsync() => Call<ICollection<YearLevel>>(null);
        public Task<ICollection<YearLevel>> YearLevels_UpdateAsync(IEnumerable<YearLevel> items) => Call<ICollection<YearLevel>>(new { items });
    }
}
