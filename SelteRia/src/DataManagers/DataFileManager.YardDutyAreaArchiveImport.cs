/*
 * Synchronises the stored archive yard duty areas of one archive id with an imported set, matching
 * import MyGuid to row Key. The import is deduplicated, left-joined to stored rows, then matches
 * are updated, new items inserted and leftover rows deleted in one save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers;

#region DataFileManager


public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
	where T : DataFile
	where U : DataFileReaderWriter
{
	protected async Task ProcessImportYardDutyAreasArchive(IEnumerable<YardDutyArea> importArchiveYardDutyAreas,
		int tdArchiveId)
	{
		// Keeps one item per MyGuid, the last one seen, so later duplicates win.
		var itemList = (from a in importArchiveYardDutyAreas group a by a.MyGuid into b select b.Last()).ToList();

		using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
		{
			db.Database.SetCommandTimeout(300);

			List<Archive_YardDutyArea> existing = (from a in db.Archive_YardDutyAreas where a.Archive_TDID.Equals(tdArchiveId) select a).ToList();

			// Order is the 1-based position in the deduplicated list, e.g. the third item gets 3;
			// when stored rows share a Key, only the first is matched.
			var diffQuery = from p
					in itemList
				join r
					in (from r in existing group r by r.Key into rg select rg.First())
					on p.MyGuid equals r.Key into q2
				from q in q2.DefaultIfEmpty()
				select new { Import = p, Existing = q, Order = itemList.IndexOf(p) + 1 };

			foreach (var item in
			         diffQuery.Where(p => p.Existing != null))
			{
				item.Existing.Code = item.Import.Code;
				item.Existing.Name = item.Import.Name;
				item.Existing.Site = item.Import.Site;
				item.Existing.Order = item.Order;
			}

			// Imports without a matching row become new rows of this archive.
			db.Archive_YardDutyAreas.AddRange(
				from p in diffQuery
				where p.Existing == null
				select new Archive_YardDutyArea()
				{
					Code = p.Import.Code,
					Name = p.Import.Name,
					Site = p.Import.Site,
					Order = p.Order,
					Key = p.Import.MyGuid,
					Archive_TDID = tdArchiveId
				}
			);

			// Deletes rows whose Key is absent from the import, plus duplicate-key rows the join
			// skipped.
			db.Archive_YardDutyAreas.RemoveRange(from a in from p in existing
				join q in itemList on p.Key equals q.MyGuid into q2
				from q in q2.DefaultIfEmpty()
				select new { p, q }
				where a.q == null || !(from r in diffQuery where r.Existing != null select r.Existing).Contains(a.p)
				select a.p
			);

			await db.SaveChangesAsync();
		}
	}
}

#endregion DataFileManager
