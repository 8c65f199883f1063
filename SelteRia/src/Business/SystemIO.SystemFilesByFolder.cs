/*
 * Lists the archive contents of one folder after an access check: archived subfolders first, then
 * archive file records from non-deleted entries in that folder, both projected into one detail
 * type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Model;
using SelteRia.DBData.Primary;
using static SelteRia.DBData.Primary.TDSContext;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static async Task<IEnumerable<TDS_SystemFileDetails>> GetSystemFilesByFolderID(int folderId, bool notRecycled, int requestorId)
        {
            // Runs before the context is opened, so the queries only execute once this awaited
            // check completes.
            await DataAccessSecurity.CheckFolderAccess(folderId, requestorId);

            List<TDS_SystemFileDetails> files = new List<TDS_SystemFileDetails>();
            using var db = new TDSContext(ConnectionType.Primary);

            // The HasValue != notRecycled test selects unrecycled items when notRecycled is true
            // and only recycled ones when false.
            files.AddRange(await db.Folders.Where(p => p.ParentID.Equals(folderId) && p.RecycledOn.HasValue != notRecycled && p.Archive).Select(TDS_SystemFileDetails.FolderLoad).ToArrayAsync());
            // The join on TDFID matches each archive row to its TDFX entry, which supplies the
            // folder, recycle and deleted filters.
            files.AddRange(await db.Archive_TDs.Join(db.TDFXes, p => p.TDFID, q => q.ID, (p, q) => new { p, q }).Where(h => h.q.FolderID.Equals(folderId) && h.q.RecycledOn.HasValue != notRecycled && !h.q.Deleted).Select(h => h.p).Select(TDS_SystemFileDetails.WithoutDataPTLoad).ToArrayAsync());

            return files;
        }
    }
}
