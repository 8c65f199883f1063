/*
 * Merges imported allocations and courses into the archive tables of one archive. It drops
 * duplicate input and loads key-to-ID lookups for the archive's periods, teachers, rooms, classes,
 * faculties and class groups. For allocations and then courses, it updates rows whose Key matches,
 * adds rows for new keys, and deletes archive rows whose key is not in the import. Allocations are
 * saved before any course is read. The caller's classGroupIdLookup maps import class group guids
 * to archive IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.DBData.Primary.Model;
using Allocation = SelteRia.Model.IOMapping.Allocation;
using Course = SelteRia.Model.IOMapping.Course;
using Archive_Class = SelteRia.DBData.Primary.Model.Archive_Class;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.DataManagers
{
	public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
		where T : DataFile where U : DataFileReaderWriter
	{
        /// <summary>
        /// tdArchiveId scopes every read, insert and delete to one archive. Each allocation's
        /// ClassGroupID and PeriodID must be present in classGroupIdLookup and the period lookup,
        /// because allocations use the dictionary indexer and throw KeyNotFoundException otherwise.
        /// </summary>
        protected async Task ProcessImportAllocationsCoursesArchive(IEnumerable<Allocation> importAllocations, IEnumerable<Course> importCourses, Dictionary<Guid, int> classGroupIdLookup, int tdArchiveId)
        {
            // For each (ClassGroupID, PeriodID) pair the last input wins, and groups keep
            // first-seen order: inputs A(g1,p1), B(g1,p2), C(g1,p1) give [C, B].
            var allocationList = importAllocations.GroupBy(a => new { a.ClassGroupID, a.PeriodID }).Select(b => b.Last()).ToList();
            // Courses sharing a CourseID collapse to the last one, in first-seen order.
            var courseList = importCourses.GroupBy(a => a.CourseID).Select(b => b.Last()).ToList();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Allows 300 seconds per command, which covers the loads and both SaveChangesAsync
                // calls on this context.
                db.Database.SetCommandTimeout(300);

                // Rows with a null key are skipped, and ToDictionaryAsync throws if two rows in
                // the archive share a key.
                var periodIdLookup = await db.Archive_Periods.Where(a => a.Archive_TDID == tdArchiveId && a.PeriodKey != null).ToDictionaryAsync(a => a.PeriodKey.Value, a => a.ID);
                var teacherIdLookup = await db.Archive_Teachers.Where(a => a.Archive_TDID == tdArchiveId && a.TeacherKey != null).ToDictionaryAsync(a => a.TeacherKey.Value, a => a.ID);
                var roomIdLookup = await db.Archive_Rooms.Where(a => a.Archive_TDID == tdArchiveId && a.RoomKey != null).ToDictionaryAsync(a => a.RoomKey.Value, a => a.ID);
                var classIdLookup = await db.Archive_Classes.Where(a => a.Archive_TDID == tdArchiveId && a.ClassKey != null).ToDictionaryAsync(a => a.ClassKey.Value, a => a.ID);
                var facultyIdLookup = await db.Archive_Faculties.Where(a => a.Archive_TDID == tdArchiveId && a.FacultyKey != null).ToDictionaryAsync(a => a.FacultyKey.Value, a => a.ID);
                // Like the other lookups this one filters out a null ClassGroupKey before reading
                // .Value.
                var groupRowIDLookup = await db.Archive_ClassGroups.Include(a => a.RollClass).Where(a => a.Archive_TDID == tdArchiveId && a.ClassGroupKey != null).ToDictionaryAsync(a => a.ClassGroupKey.Value, a => a.RollClass.Code + " " + a.RollClassBlock);

                //Join the source allocations to the target allocations based on their keys.
                //If the allocation exists in the target list, we then update it as necessary, else we create the import object and mark the allocation for addition to the db context
                var existingAllocations = await db.Archive_Allocations.Where(a => a.Archive_TDID == tdArchiveId).ToArrayAsync();

                // This is a left join. Existing rows are grouped by Key and only the first is
                // kept, so duplicate keys in the table cannot pair one import with several rows.
                // Unmatched imports get a null Existing.
                var diffQueryAllocations = (from p in allocationList
                                            join qInner in (
                                                    from r in existingAllocations
                                                    group r by r.Key into grp
                                                    select grp.First())
                                            on p.AllocationID equals qInner.Key into q
                                            from q2 in q.DefaultIfEmpty()
                                            select new
										{
											// Order is the 1-based position in the deduplicated
											// list, so [C, B] gives C order 1 and B order 2.
											Import = p,
											Existing = q2,
											Order = allocationList.IndexOf(p) + 1
										}).ToArray();

                // Matched rows are tracked by the context, so setting their properties is enough
                // for SaveChangesAsync to update them.
                foreach (var item in diffQueryAllocations.Where(p => p.Existing != null))
                {
                    item.Existing.ClassGroupID = classGroupIdLookup[item.Import.ClassGroupID];
                    item.Existing.PeriodID = periodIdLookup[item.Import.PeriodID];
                    item.Existing.Manual = item.Import.Manual;
                    item.Existing.Order = item.Order;
                }

				// Unmatched imports become new rows that carry the import's AllocationID as Key,
				// so the next import can match them.
				db.Archive_Allocations.AddRange(diffQueryAllocations.Where(a => a.Existing == null).Select(a => new Archive_Allocation()
				{
					ClassGroupID = classGroupIdLookup[a.Import.ClassGroupID],
					PeriodID = periodIdLookup[a.Import.PeriodID],
					Manual = a.Import.Manual,
					Order = a.Order,
					Key = a.Import.AllocationID,
					Archive_TDID = tdArchiveId
				}).ToArray());

				// The values are cast to Guid? so Contains can compare them with the nullable Key
				// column.
				var allocatedKeys = allocationList.Select(a => (Guid?)a.AllocationID).ToArray();

                // Rows whose key is absent from the import are deleted, and so are rows with a
                // null Key. Duplicate-key rows that the join skipped stay, because their key is
                // still listed.
                db.Archive_Allocations.RemoveRange(
                    existingAllocations.Where(a => !allocatedKeys.Contains(a.Key)).ToArray());

                // Allocation changes are committed before the course pass begins.
                await db.SaveChangesAsync();

                //Join the source courses to the target courses based on their keys.
                //If the course exists in the target list, we then update it as necessary, else we create the import object and mark the course for addition to the db context

                var existingCourses = await db.Archive_Courses.Where(a => a.Archive_TDID == tdArchiveId).ToArrayAsync();

                //Row & order seemingly get out of sync in V10 files so recreate here by group position
                if (DataContainer.Version == TDS_SystemFileDetails.FileVersion.V10)
                    courseList.GroupBy(l => l.ClassGroupID).SelectMany(g => g.Select((x, i) => x.Row = i + 1)).ToList();

                // Courses use the same left join and 1-based order as allocations.
                var diffQueryCourses = (from p in courseList
                                        join qInner in (
                                                from r in existingCourses
                                                group r by r.Key into grp
                                                select grp.First())
                                        on p.CourseID equals qInner.Key into q
                                        from q2 in q.DefaultIfEmpty()
                                        select new
										{
											Import = p,
											Existing = q2,
											Order = courseList.IndexOf(p) + 1
										}).ToArray();

				// Unlike allocations, a course with an unknown or null reference has that foreign
				// key set to null instead of throwing.
				foreach (var item in diffQueryCourses.Where(p => p.Existing != null))
				{
					var course = item.Existing;
					// ContainsKey comes before the indexer, so a class group missing from the
					// caller's map is stored as null.
					course.ClassGroupID = classGroupIdLookup.ContainsKey(item.Import.ClassGroupID) ? classGroupIdLookup[item.Import.ClassGroupID] : null;
					course.FacultyID = item.Import.FacultyID != null && facultyIdLookup.ContainsKey(item.Import.FacultyID.Value) ? facultyIdLookup[item.Import.FacultyID.Value] : null;
					course.TeacherID = teacherIdLookup.ContainsKey(item.Import.TeacherID) ? teacherIdLookup[item.Import.TeacherID] : null;
					course.ClassID = classIdLookup.ContainsKey(item.Import.ClassID) ? classIdLookup[item.Import.ClassID] : null;
					course.RoomID = item.Import.RoomID != null && roomIdLookup.ContainsKey(item.Import.RoomID.Value) ? roomIdLookup[item.Import.RoomID.Value] : null;
					// Row comes from the import, or from the per-group renumbering when the file
					// is V10.
					course.Row = item.Import.Row;
                    course.SiteNo = item.Import.SiteNo;
					course.Order = item.Order;
				}

				// New courses also get GroupRowID, made from the class group's roll class code,
				// its block and the course row. Code "7A", block 2 and row 3 give "7A 2 (3)". With
				// no matching class group it is empty, and existing courses keep their stored
				// value.
				db.Archive_Courses.AddRange(diffQueryCourses.Where(a => a.Existing == null).Select(a =>
				new Archive_Course
				{
					ClassGroupID = classGroupIdLookup.ContainsKey(a.Import.ClassGroupID) ? classGroupIdLookup[a.Import.ClassGroupID] : null,
					FacultyID = a.Import.FacultyID != null && facultyIdLookup.ContainsKey(a.Import.FacultyID.Value) ? facultyIdLookup[a.Import.FacultyID.Value] : null,
					TeacherID = teacherIdLookup.ContainsKey(a.Import.TeacherID) ? teacherIdLookup[a.Import.TeacherID] : null,
					ClassID = classIdLookup.ContainsKey(a.Import.ClassID) ? classIdLookup[a.Import.ClassID] : null,
					RoomID = a.Import.RoomID != null && roomIdLookup.ContainsKey(a.Import.RoomID.Value) ? roomIdLookup[a.Import.RoomID.Value] : null,
					Row = a.Import.Row,
					SiteNo = a.Import.SiteNo,
					Order = a.Order,
                    GroupRowID = groupRowIDLookup.ContainsKey(a.Import.ClassGroupID) ? groupRowIDLookup[a.Import.ClassGroupID] + " (" + a.Import.Row + ")" : string.Empty,
					Key = a.Import.CourseID,
					Archive_TDID = tdArchiveId
				}).ToArray());

                // These keys decide which archive courses survive. Rows with a null Key are
                // deleted.
                var courseIds = courseList.Select(a => (Guid?)a.CourseID).ToArray();

                db.Archive_Courses.RemoveRange(
                    existingCourses.Where(a => !courseIds.Contains(a.Key)).ToArray());
                // Commits the course updates, inserts and deletes together in one save.
                await db.SaveChangesAsync();
            }
        }
    }
}
