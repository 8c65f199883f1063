/*
 * Lists the records of one folder and trims the archive history of the current file; both archive
 * methods filter archive rows by FileID and treat the row with the highest ID as the newest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where U : DataFileReaderWriter
        where T : DataFile
    {
        private async Task<List<SOF>> GetSOFInFolderList(int folderId, bool notRecycled)
        {
            // The access check runs before any query, so if it fails, the method stops before a
            // database context opens.
            await DataAccessSecurity.CheckFolderAccess(folderId, UserContext);
            var sofList = new List<SOF>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // With notRecycled true, only rows without a RecycledOn value match; with false,
                // only recycled rows match.
                IEnumerable<SOFX> sofs = db.SOFXes.Where(p => p.FolderID.Equals(folderId) && p.RecycledOn.HasValue != notRecycled);
                var publishDates = await TasksData.GetSOFPublishDates(sofs.Select(p => p.ID).ToArray());
                foreach (var sof in sofs)
                {
                    // A record with no entry in the publish-date lookup gets a null date.
                    sofList.Add(new SOF(sof, publishDates.ContainsKey(sof.ID) ? publishDates[sof.ID] : null));
                }
            }

            return sofList;
        }

        protected async Task<int> FindArchive()
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Yields 0 when the file has no archive rows.
                return (await db.Archive_TDs.OrderBy(a => a.ID).LastOrDefaultAsync(p => p.TDFID == FileID))?.ID ?? 0;
            }
        }

        protected async Task CleanupArchive()
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                var archives = await db.Archive_TDs.Where(p => p.TDFID.Equals(FileID)).OrderBy(a => a.ID).ToArrayAsync();

                // Keep the latest version
                var keep = archives.LastOrDefault();
                // For archive IDs 3, 5 and 9, row 9 is kept and rows 3 and 5 are removed; with no
                // rows, nothing is removed and nothing is saved.
                var remove = archives.Except(new[] { keep });

                if (remove.Any())
                {
                    db.Archive_TDs.RemoveRange(remove);
                    await db.SaveChangesAsync();
                }
            }
        }
    }
}
