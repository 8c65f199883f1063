/*
 * Brings an archive's class groups, MRCGs and the links between them into line with imported
 * records, in three stages that each update rows with a matching key, insert unmatched imports,
 * delete existing rows the import lacks, then save. Class groups and MRCGs are saved before links
 * because link rows are written with the database IDs those saves produce. The class-group ID map
 * built along the way is also the method's result.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers {

	#region Data Managers

	public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
	where T : Model.DataFile
	where U : FileIO.ReaderWriters.DataFileReaderWriter {

		/// <summary>
		/// rollClassIdLookup must hold every RollClassID the imported class groups use, and every
		/// link must name an MRCG and class group in this import; otherwise a dictionary lookup
		/// throws KeyNotFoundException.
		/// </summary>
		protected async Task<Dictionary<Guid, int>> ProcessImportClassGroupsArchive(Dictionary<Guid, int> rollClassIdLookup, IEnumerable<RollClassGroup> importArchiveClassGroups, IEnumerable<MRCGClassGroup> importArchiveMRCGLinks, IEnumerable<MultiRollClassGroup> importArchiveMRCGs, int tdArchiveId) {
			// Imported duplicates collapse to their last occurrence, so if two rows share a
			// ClassGroupID, the later one's values are kept.
			List<RollClassGroup> classGroupList = importArchiveClassGroups.GroupBy(a => a.ClassGroupID).Select(b => b.Last()).ToList();
			List<MultiRollClassGroup> mrcgList = importArchiveMRCGs.GroupBy(a => a.MRCGID).Select(b => b.Last()).ToList();
			List<MRCGClassGroup> links = importArchiveMRCGLinks.GroupBy(a => (a.MRCGID, a.ClassGroupID, a.RollClassBlock)).Select(b => b.Last()).ToList();
			Dictionary<Guid, int> classGroupIdLookup = [];

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary)) {
				db.Database.SetCommandTimeout(300);
				Archive_ClassGroup[] existingClassGroups = await db.Archive_ClassGroups.Where(a => a.Archive_TDID == tdArchiveId).ToArrayAsync();
				// Left join of each import to at most one existing row, the first per key; q is
				// null for new rows, and i is the 1-based position in the deduplicated list,
				// stored as Order.
				var diffQueryClassGroups = (from p in classGroupList
							join q in (from r in existingClassGroups group r by r.ClassGroupKey into r select r.First()) on p.ClassGroupID equals q.ClassGroupKey into q2
							from q in q2.DefaultIfEmpty()
							select new { p, q, i = classGroupList.IndexOf(p) + 1 }).ToArray();
				foreach (var item in diffQueryClassGroups.Where(p => p.q != null)) {
					item.q.RollClassID = rollClassIdLookup[item.p.RollClassID];
					item.q.RollClassBlock = item.p.RollClassBlock;
					item.q.Periods = item.p.Periods;
					item.q.Doubles = item.p.Doubles;
					item.q.Quadruples = item.p.Quadruples;
					item.q.ColourCode = item.p.ColourCode;
					// Imported Load is divided by 100, so 250 is stored as 2.50.
					item.q.Load = (decimal)item.p.Load / 100;
					item.q.Order = item.i;
				}
				db.Archive_ClassGroups.AddRange(diffQueryClassGroups.Where(a => a.q == null).Select(a => new Archive_ClassGroup { RollClassID = rollClassIdLookup[a.p.RollClassID], RollClassBlock = a.p.RollClassBlock, Periods = a.p.Periods, Doubles = a.p.Doubles, Quadruples = a.p.Quadruples, ColourCode = a.p.ColourCode, Load = (decimal)a.p.Load / 100, Order = a.i, ClassGroupKey = a.p.ClassGroupID, Archive_TDID = tdArchiveId }).ToArray());
				Guid?[] keepRCGIds = classGroupList.Select(a => (Guid?)a.ClassGroupID).ToArray();
				// Existing rows whose key is absent from the import are deleted.
				db.Archive_ClassGroups.RemoveRange(existingClassGroups.Where(a => !keepRCGIds.Contains(a.ClassGroupKey)).ToArray());
				await db.SaveChangesAsync();
				// Built after saving so newly inserted rows already carry their generated IDs.
				classGroupIdLookup = await db.Archive_ClassGroups.Where(a => a.Archive_TDID == tdArchiveId).ToDictionaryAsync(a => a.ClassGroupKey.Value, a => a.ID);

				Archive_MRCG[] existingMrcgs = await db.Archive_MRCGs.Where(a => a.Archive_TDID == tdArchiveId).ToArrayAsync();
				var diffQueryMrcgs = (from p in mrcgList
						      join q in (from r in existingMrcgs group r by r.Key into r select r.First()) on p.MRCGID equals q.Key into q2
						      from q in q2.DefaultIfEmpty()
						      select new { p, q, i = mrcgList.IndexOf(p) + 1 }).ToArray();
				// Same update-insert-delete pattern as class groups, keyed on MRCGID; null Code
				// and Name become empty strings.
				foreach (var item in diffQueryMrcgs.Where(p => p.q != null)) {
					item.q.Code = item.p.Code ?? "";
					item.q.Name = item.p.Name ?? "";
					item.q.DefaultCode = item.p.DefaultCode;
					item.q.Order = item.i;
				}
				db.Archive_MRCGs.AddRange(diffQueryMrcgs.Where(a => a.q == null).Select(a => new Archive_MRCG { Code = a.p.Code ?? "", Name = a.p.Name ?? "", DefaultCode = a.p.DefaultCode ?? "", Order = a.i, Key = a.p.MRCGID, Archive_TDID = tdArchiveId }).ToArray());
				Guid?[] keepMrcgIds = mrcgList.Select(a => (Guid?)a.MRCGID).ToArray();
				db.Archive_MRCGs.RemoveRange(existingMrcgs.Where(a => !keepMrcgIds.Contains(a.Key)).ToArray());
				await db.SaveChangesAsync();
				Dictionary<Guid, int> mrcgIdLookup = await db.Archive_MRCGs.Where(a => a.Archive_TDID == tdArchiveId).ToDictionaryAsync(a => a.Key.Value, a => a.ID);

				// Links have no archive ID of their own, so they are scoped through their MRCG's
				// Archive_TDID.
				Archive_MRCGClassGroup[] existingLinks = await db.Archive_MRCGClassGroups.Where(a => a.MRCG.Archive_TDID == tdArchiveId).ToArrayAsync();
				// Import links are matched on their translated database IDs, so the lookups from
				// the two earlier saves must already be complete.
				var diffQueryLinks = (from p in links
						      join q in existingLinks on (mrcgIdLookup[p.MRCGID], classGroupIdLookup[p.ClassGroupID]) equals (q.MRCGID, q.ClassGroupID) into q2
						      from q in q2.DefaultIfEmpty()
						      select new { p, q }).ToArray();
				db.Archive_MRCGClassGroups.AddRange(diffQueryLinks.Where(a => a.q == null).Select(a => new Archive_MRCGClassGroup { MRCGID = mrcgIdLookup[a.p.MRCGID], ClassGroupID = classGroupIdLookup[a.p.ClassGroupID] }).ToArray());
				// Reverse left join: existing links with no matching import link are deleted.
				db.Archive_MRCGClassGroups.RemoveRange((from p in existingLinks
									join q in links on (p.MRCGID, p.ClassGroupID) equals (mrcgIdLookup[q.MRCGID], classGroupIdLookup[q.ClassGroupID]) into q2
									from q in q2.DefaultIfEmpty()
									where q == null
									select p).ToArray());
				await db.SaveChangesAsync();
			}

			// Includes every class group in the archive after the sync, keyed by ClassGroupKey.
			return classGroupIdLookup;
		}

	}

    #endregion

}
