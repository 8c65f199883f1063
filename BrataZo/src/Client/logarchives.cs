/*
 * Fetches the archive log list and the contents of one archived log file, each through a
 * disposable ServicesClient for LogArchivesClient.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class LogArchives
    {
        public static async Task<ICollection<ArchiveLog>> GetArchiveLogList()
        {
            ICollection<ArchiveLog> archiveLogs;
            using (var client = new ServicesClient<LogArchivesClient>())
            {
                archiveLogs = await client.GetClient().LogArchives_GetArchiveLogListAsync();
            }
            return archiveLogs;
        }
        /// <summary>
        /// fromLink chooses between two service operations that both take blobFileName. When true
        /// it calls the FromLink variant, and by default it calls the plain one. Either way the
        /// file comes back as a string.
        /// </summary>
        public static async Task<string> GetArchiveFile(string blobFileName, bool fromLink = false)
        {
            var file = string.Empty;
            using (var client = new ServicesClient<LogArchivesClient>())
            {
                if (fromLink)
                {
                    file = await client.GetClient().LogArchives_GetArchiveLogFileFromLinkAsync(blobFileName);
                }
                else
                {
                    file = await client.GetClient().LogArchives_GetArchiveLogFileAsync(blobFileName);
                }
            }
            return file;
        }
    }
}
