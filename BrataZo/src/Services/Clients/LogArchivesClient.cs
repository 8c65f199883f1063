// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// ArchiveLog entries come from GetArchiveLogList. Both file getters take a blobFileName string
    /// and return a string.
    /// </summary>
    public class LogArchivesClient : ServiceClientBase
    {
        public LogArchivesClient() : base("LogArchives") { }

        public Task<string> LogArchives_GetArchiveLogFileAsync(string blobFileName) => Call<string>(new { blobFileName });
        /// <summary>
        /// Sends an argument object identical to GetArchiveLogFile's; the two differ only in
        /// operation name.
        /// </summary>
        public Task<string> LogArchives_GetArchiveLogFileFromLinkAsync(string blobFileName) => Call<string>(new { blobFileName });
        public Task<ICollection<ArchiveLog>> LogArchives_GetArchiveLogListAsync() => Call<ICollection<ArchiveLog>>(null);
    }
}
