// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Report shares are keyed on Guid ids rather than ints.
    /// </summary>
    public class SharingClient : ServiceClientBase
    {
        public SharingClient() : base("Sharing") { }

        /// <summary>
        /// Sends a ReportSharePackage and reads back a ReportShare.
        /// </summary>
        public Task<ReportShare> Sharing_AddAsync(ReportSharePackage reportSharePackage) => Call<ReportShare>(new { reportSharePackage });
        public Task<int> Sharing_CountAsync() => Call<int>(null);
        /// <summary>
        /// The id is a Guid.
        /// </summary>
        public Task Sharing_DeleteAsync(Guid id) => Call(new { id });
        public Task<ReportShare> Sharing_GetAsync(Guid id) => Call<ReportShare>(new { id });
        /// <summary>
        /// Reads the data back as a byte array, keyed on the same Guid.
        /// </summary>
        public Task<byte[]> Sharing_GetDataAsync(Guid id) => Call<byte[]>(new { id });
        public Task<ICollection<ReportShare>> Sharing_ListAsync() => Call<ICollection<ReportShare>>(null);
        /// <summary>
        /// Takes and returns a single share rather than a collection.
        /// </summary>
        public Task<ReportShare> Sharing_UpdateAsync(ReportShare share) => Call<ReportShare>(new { share });
    }
}
