/*
 * Brings an archive's stored room-unavailable rows in line with an imported set. Imports are first
 * deduplicated per room and period, then their Guid keys are mapped to archive IDs through the
 * caller's room lookup and a period lookup read from the database. Matched rows are updated, new
 * imports are added, and stored rows with no import are removed, all saved together.
 */
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers {
	/// <summary>
	/// This class handles declaratively both during import and during export, by automatically mapping between the class
	/// and the file, using IOMapping attributes.
	/// </summary>
	public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
		where T : DataFile
		where U : DataFileReaderWriter {

		protected async Task ProcessImportRoomUnavailablesArchive(IEnumerable<RoomUnavailable> importRoomUnavailables, Dictionary<Guid, int> roomIdLookup, int tdArchiveId) {
			// When several imports share a room and period, only the last one is kept: with
			// reasons A then B, only B is written.
			List<RoomUnavailable> roomUnavailableList = importRoomUnavailables.GroupBy(a => new {
					a.RoomID,
					a.PeriodID
				})
				.Select(b => b.Last())
				.ToList();

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false)) {
				db.Database.SetCommandTimeout(300);

				// Only periods of this archive that have a PeriodKey are mapped. A room or period
				// Guid that is missing from a lookup makes the indexer throw KeyNotFoundException
				// once a query runs.
				Dictionary<Guid, int> periodIdLookup = db.Archive_Periods.Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.PeriodKey.HasValue)
					.ToDictionary(p => p.PeriodKey.Value, q => q.ID);
				List<Archive_RoomUnavailable> existing = db.Archive_RoomUnavailables.Where(p => p.Room.Archive_TDID.Equals(tdArchiveId))
					.ToList();

				// This is a left join on the translated IDs, so Existing is null for an import
				// with no stored row. The query is deferred and runs again each time it is
				// enumerated below.
				var diffQuery = from p in roomUnavailableList
					join q in existing on new {
						RoomID = roomIdLookup[p.RoomID],
						PeriodID = periodIdLookup[p.PeriodID]
					} equals new {
						q.RoomID,
						q.PeriodID
					} into q2
					from q in q2.DefaultIfEmpty()
					select new {
						Import = p,
						Existing = q
					};

				foreach (var item in diffQuery.Where(p => p.Existing != null)) {
					item.Existing.PeriodID = periodIdLookup[item.Import.PeriodID];
					item.Existing.RoomID = roomIdLookup[item.Import.RoomID];
					item.Existing.Reason = item.Import.Reason;
				}
				db.Archive_RoomUnavailables.AddRange(diffQuery.Where(p => p.Existing == null)
					.Select(p => new Archive_RoomUnavailable() {
						PeriodID = periodIdLookup[p.Import.PeriodID],
						RoomID = roomIdLookup[p.Import.RoomID],
						Reason = p.Import.Reason
					}));

				var removeQuery = from p in existing
					join q in roomUnavailableList on new {
						p.RoomID,
						p.PeriodID
					} equals new {
						RoomID = roomIdLookup[q.RoomID],
						PeriodID = periodIdLookup[q.PeriodID]
					} into q2
					from q in q2.DefaultIfEmpty()
					select new {
						Existing = p,
						Import = q
					};
				// Deletes stored rows that no deduplicated import matched. The membership test
				// re-runs diffQuery against the same loaded objects.
				db.Archive_RoomUnavailables.RemoveRange(removeQuery.Where(a => a.Import == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(a.Existing)).Select(a => a.Existing));
				// The updates, inserts and deletes are tracked on this one context and committed
				// in this single call.
				await db.SaveChangesAsync();
			}
		}
	}
}
