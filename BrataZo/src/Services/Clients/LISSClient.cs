// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Manages LISSConsumption records and their links to LISSConfig entries.
    /// GetLISSConsumptionConfigIds reads the linked config ids for a consumption, and
    /// UpdateLISSConsumptionConfig sends ids for it. Error logs for a consumption are read as a
    /// count plus pages.
    /// </summary>
    public class LISSClient : ServiceClientBase
    {
        public LISSClient() : base("LISS") { }

        /// <summary>
        /// CountLissErrorLog and LissErrorLogs take the same id, so a pager can size its pages from
        /// the count first. For example, a count of 45 with pageSize 20 gives three pages, the last
        /// holding 5 entries.
        /// </summary>
        public Task<int> LISS_CountLissErrorLogAsync(int id) => Call<int>(new { id });
        public Task<ICollection<LISSConfig>> LISS_GetLISSConfigsAsync() => Call<ICollection<LISSConfig>>(null);
        public Task<ICollection<int>> LISS_GetLISSConsumptionConfigIdsAsync(int lissConsumptionId) => Call<ICollection<int>>(new { lissConsumptionId });
        public Task<ICollection<TimetableStructure>> LISS_GetLISSConsumptionTimetableStructureAsync(int lissConsumptionId) => Call<ICollection<TimetableStructure>>(new { lissConsumptionId });
        public Task<ICollection<LISSConsumption>> LISS_LISSConsumptionAddAsync(IEnumerable<LISSConsumption> consumptions) => Call<ICollection<LISSConsumption>>(new { consumptions });
        public Task<int> LISS_LISSConsumptionCountAsync() => Call<int>(null);
        public Task LISS_LISSConsumptionDeleteAsync(int id) => Call(new { id });
        public Task<LISSConsumption> LISS_LISSConsumptionGetAsync(int id) => Call<LISSConsumption>(new { id });
        /// <summary>
        /// ImmediateSync and ImmediateValidation send only the consumption id and return nothing
        /// beyond the task itself.
        /// </summary>
        public Task LISS_LISSConsumptionImmediateSyncAsync(int id) => Call(new { id });
        public Task LISS_LISSConsumptionImmediateValidationAsync(int id) => Call(new { id });
        public Task<ICollection<LISSConsumption>> LISS_LISSConsumptionListAsync() => Call<ICollection<LISSConsumption>>(null);
        public Task<LISSConsumption> LISS_LISSConsumptionNewAsync() => Call<LISSConsumption>(null);
        /// <summary>
        /// PagedList sends pageIndex and pageSize unchanged. This method does not check them, so
        /// zero or negative values go to Call as given.
        /// </summary>
        public Task<ICollection<LISSConsumption>> LISS_LISSConsumptionPagedListAsync(int pageIndex, int pageSize) => Call<ICollection<LISSConsumption>>(new { pageIndex, pageSize });
        public Task LISS_LISSConsumptionRemoveFilesAsync(int id) => Call(new { id });
        public Task<ICollection<LISSConsumption>> LISS_LISSConsumptionUpdateAsync(IEnumerable<LISSConsumption> consumptions) => Call<ICollection<LISSConsumption>>(new { consumptions });
        public Task<ICollection<SIFErrorLog>> LISS_LissErrorLogsAsync(int id, int pageIndex, int pageSize) => Call<ICollection<SIFErrorLog>>(new { id, pageIndex, pageSize });
        /// <summary>
        /// The consumption id and config ids are sent together and no result comes back, so reading
        /// the links back takes a call to GetLISSConsumptionConfigIds.
        /// </summary>
        public Task LISS_UpdateLISSConsumptionConfigAsync(int lissConsumptionId, IEnumerable<int> lissConfigIds) => Call(new { lissConsumptionId, lissConfigIds });
    }
}
