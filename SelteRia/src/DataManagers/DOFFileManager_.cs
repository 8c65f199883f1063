/*
 * Reports whether a different DOF record sharing the current file's display name sits in a given
 * published, non-recycled folder.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DataManagers
{
    public partial class DOFFileManager : DataFileManager<SelteRia.Model.DOF, DOFFileReaderWriter>
	{
        public async Task<bool> IsFileExistAsync(int folderId)
		{
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				// Self-join on DisplayName: q is the current file (FileID) and p any other record
				// with that name in folderId; e.g. files 5 and 9 both named "A", 9 in folder 3,
				// give true for folderId 3.
				return await db.DOFs.Join(db.DOFs, p => p.DisplayName, q => q.DisplayName, (p, q)
					=> new { p, q })
					.Where(h => h.q.ID == this.FileID && h.p.ID != this.FileID && h.p.FolderID == folderId
					&& h.p.Folder.Published == true && h.q.Folder.Published == true && h.p.Folder.Recycled == false).Select(m => m.p).AnyAsync();
			}
		}
	}
}
