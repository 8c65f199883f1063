// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Covers two entity kinds, SIFIntegratedApplication and SIFConsumption, each with add, count,
    /// delete, get, list, new, paged list and update, plus session and error-log calls tied to an
    /// application.
    /// </summary>
    public class SIFClient : ServiceClientBase
    {
        public SIFClient() : base("SIF") { }

        /// <summary>
        /// Keyed on a single int id, with the count read back as an int.
        /// </summary>
        public Task<int> SIF_CountSIFErrorLogAsync(int id) => Call<int>(new { id });
        public Task<ICollection<SIFIntegratedApplication>> SIF_SIFAddAsync(IEnumerable<SIFIntegratedApplication> applications) => Call<ICollection<SIFIntegratedApplication>>(new { applications });
        /// <summary>
        /// The payload member is consumptions.
        /// </summary>
        public Task<ICollection<SIFConsumption>> SIF_SIFConsumptionAddAsync(IEnumerable<SIFConsumption> consumptions) => Call<ICollection<SIFConsumption>>(new { consumptions });
        public Task<int> SIF_SIFConsumptionCountAsync() => Call<int>(null);
        /// <summary>
        /// Deletes go in bulk: every id is sent as member ids in one call.
        /// </summary>
        public Task SIF_SIFConsumptionDeleteAsync(IEnumerable<int> ids) => Call(new { ids });
        public Task<SIFConsumption> SIF_SIFConsumptionGetAsync(int id) => Call<SIFConsumption>(new { id });
        /// <summary>
        /// Sends only the id; no result comes back.
        /// </summary>
        public Task SIF_SIFConsumptionImmediateSyncAsync(int id) => Call(new { id });
        public Task<ICollection<SIFConsumption>> SIF_SIFConsumptionListAsync() => Call<ICollection<SIFConsumption>>(null);
        /// <summary>
        /// Passes null; the returned consumption depends on nothing the caller sends.
        /// </summary>
        public Task<SIFConsumption> SIF_SIFConsumptionNewAsync() => Call<SIFConsumption>(null);
        /// <summary>
        /// pageIndex and pageSize pass through unchecked; for example 2 and 25 reach Call exactly
        /// as given.
        /// </summary>
        public Task<ICollection<SIFConsumption>> SIF_SIFConsumptionPagedListAsync(int pageIndex, int pageSize) => Call<ICollection<SIFConsumption>>(new { pageIndex, pageSize });
        /// <summary>
        /// Keyed on a single int id, with no result.
        /// </summary>
        public Task SIF_SIFConsumptionRemoveFilesAsync(int id) => Call(new { id });
        public Task<ICollection<SIFConsumption>> SIF_SIFConsumptionUpdateAsync(IEnumerable<SIFConsumption> consumptions) => Call<ICollection<SIFConsumption>>(new { consumptions });
        public Task<int> SIF_SIFCountAsync() => Call<int>(null);
        /// <summary>
        /// Bulk int ids under member ids, the same shape as the consumption delete.
        /// </summary>
        public Task SIF_SIFDeleteAsync(IEnumerable<int> ids) => Call(new { ids });
        /// <summary>
        /// The application id is sent with the paging pair as members id, pageIndex and pageSize,
        /// in that order.
        /// </summary>
        public Task<ICollection<SIFErrorLog>> SIF_SIFErrorLogsAsync(int id, int pageIndex, int pageSize) => Call<ICollection<SIFErrorLog>>(new { id, pageIndex, pageSize });
        public Task<SIFIntegratedApplication> SIF_SIFGetAsync(int id) => Call<SIFIntegratedApplication>(new { id });
        public Task<ICollection<SIFIntegratedApplication>> SIF_SIFListAsync() => Call<ICollection<SIFIntegratedApplication>>(null);
        /// <summary>
        /// Passes null, like the consumption New call.
        /// </summary>
        public Task<SIFIntegratedApplication> SIF_SIFNewAsync() => Call<SIFIntegratedApplication>(null);
        /// <summary>
        /// Paging values pass through unchecked, as in the consumption paged list.
        /// </summary>
        public Task<ICollection<SIFIntegratedApplication>> SIF_SIFPagedListAsync(int pageIndex, int pageSize) => Call<ICollection<SIFIntegratedApplication>>(new { pageIndex, pageSize });
        /// <summary>
        /// Session ids are long, unlike the int ids of the other SIF delete calls.
        /// </summary>
        public Task SIF_SIFSessionDeleteAsync(IEnumerable<long> ids) => Call(new { ids });
        /// <summary>
        /// Sessions are looked up by a string applicationKey rather than a numeric id.
        /// </summary>
        public Task<ICollection<SIFApplicationSession>> SIF_SIFSessionListAsync(string applicationKey) => Call<ICollection<SIFApplicationSession>>(new { applicationKey });
        public Task<ICollection<SIFIntegratedApplication>> SIF_SIFUpdateAsync(IEnumerable<SIFIntegratedApplication> applications) => Call<ICollection<SIFIntegratedApplication>>(new { applications });
    }
}
