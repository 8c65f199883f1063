using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelteRia.FileIO.ReaderWriters;
using SelteRia.DBData.Primary;

namespace SelteRia.DataManagers
{
	public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
	{
		protected async Task ProcessImportUnscheduledDutiesArchive(IEnumerable<UnscheduledDuty> importUnscheduledDuties, int tdArchiveId)
		{
			// Duplicate imports keep only the last occurrence per MyGuid.
			var items = importUnscheduledDuties
				.GroupBy(a => a.MyGuid)
				.Select(b => b.Last())
				.ToList();

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				db.Database.SetCommandTimeout(300);
				var teacherIdLookup = db.Archive_Teachers
					.Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.TeacherKey.HasValue).ToDictionary(p => p.TeacherKey.Value, q => q.ID);
				var existing = db.Archive_UnscheduledDuties.Where(p => p.Archive_TDID.Equals(tdArchiveId)).ToList();

				// The query is deferred and re-evaluated by each later use. Imports with an empty
				// TeacherID are excluded, so their archived matches count as unmatched and get
				// removed. Order is the 1-based position in the de-duplicated list, e.g. the third
				// item gets 3.
				var diffQuery = items//Include Import data shown as 'p'
							 .GroupJoin(existing.GroupBy(r => r.Key).Select(r => r.First()), //Include Existing data show as 'q'
							p => (Guid?)p.MyGuid, //Join Import data on MyGuid
							q => q.Key, //Join Existing data on Key
							(p, q2) => new { p, q2 }) //Group the two to create 'p' and 'q2'
						.Where(a => a.p.TeacherID != System.Guid.Empty)
						.SelectMany(a => a.q2.DefaultIfEmpty()
						.Select(q => new { Import = a.p, Existing = q, Order = items.IndexOf(a.p) + 1 }));//Get 'p' and 'q' for one item to show both Import and Existing

				// Every matched archived entry is overwritten from the import. The indexer throws
				// KeyNotFoundException if the import's TeacherID has no archived teacher with that
				// TeacherKey, whereas added entries fall back to -1.
				foreach (var item in diffQuery.Where(p => p.Existing != null))
				{
					item.Existing.TeacherID = teacherIdLookup[item.Import.TeacherID];
					item.Existing.Code = item.Import.Code;
					item.Existing.Name = item.Import.Name;
					// Import Load is scaled down by 100, e.g. 150 becomes 1.50.
					item.Existing.Load = (decimal)item.Import.Load / 100;
					item.Existing.Order = item.Order;					
				}

				//Add
				db.Archive_UnscheduledDuties.AddRange(diffQuery.Where(p => p.Existing == null).Select(p => new Archive_UnscheduledDuty
				{
					TeacherID = teacherIdLookup.ContainsKey(p.Import.TeacherID) ? teacherIdLookup[p.Import.TeacherID] : -1,
					Code = p.Import.Code,
					Name = p.Import.Name,
					Load = (decimal)p.Import.Load / 100,
					Order = p.Order,
					Key = p.Import.MyGuid,
					Archive_TDID = tdArchiveId
				}));

				//Remove Ad Hoc Duties that are not in the import list
				db.Archive_UnscheduledDuties.RemoveRange(existing
					.GroupJoin(items,
						p => p.Key,
						q => (Guid?)q.MyGuid,
						(p, q2) => new { p, q2 })
					.SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a.p, q })
					.Where(a => a.q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(a.p))
					.Select(a => a.p));

				// Updates, additions and removals are committed in one save.
				await db.SaveChangesAsync();
			}
		}
	}
}
