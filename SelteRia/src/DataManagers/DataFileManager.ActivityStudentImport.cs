/*
 * Brings the student rows stored for one calendar's activity days and teacher-room links into line
 * with an imported list. Imports carry day and link keys, which are turned into database ids
 * through lookups. Imports are left-joined to the stored rows: matched rows get their import
 * position as Order, unmatched imports become new rows, and stored rows that no import keeps are
 * removed. One SaveChangesAsync call commits everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
    {
        /// <summary>
        /// importRoomLinks only supplies each imported link's day key; calendarId limits every
        /// database query to that calendar.
        /// </summary>
        protected async Task ProcessImportActivityStudent(IEnumerable<CalendarActivityStudent> importData, IEnumerable<CalendarActivityTeacherRoomLink> importRoomLinks, int calendarId)
        {
            List<CalendarActivityStudent> importList = new List<CalendarActivityStudent>(importData);
            List<CalendarActivityTeacherRoomLink> importRoomLinkList = new List<CalendarActivityTeacherRoomLink>(importRoomLinks);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Maps each stored day's key to its database Id; ToDictionary throws if two days
                // in the calendar share a key.
                var activityLookup = db.DO_CalendarActivityDays
                    .Where(p => p.CalendarActivity.CalendarID.Equals(calendarId))
                    .ToDictionary(a => a.CalendarActivityDayKey, b => b.Id);

                // Maps imported link keys to day keys, keeping the first link per key so
                // duplicates in the import do not make ToDictionary throw.
                var activityDayLookup = importRoomLinkList
                    .GroupBy(p => p.CalendarActivityTeacherRoomLinkID)
                    .Select(g => g.First())
                    .ToDictionary(a => a.CalendarActivityTeacherRoomLinkID, b => b.CalendarActivityDayID);

                var linkLookup = db.DO_CalendarActivityTeacherRoomLinks
                    .Where(p => p.CalendarActivityDay.CalendarActivity.CalendarID.Equals(calendarId))
                    .ToDictionary(a => a.CATeacherRoomLinkKey, b => b.Id);

                // Materialised so the same tracked entities are joined, reordered and removed
                // below.
                var existing = db.DO_CalendarActivityStudents.Where(p => p.CalendarActivityDay.CalendarActivity.CalendarID.Equals(calendarId)).ToList();

                // Left outer join of non-blank imports with stored rows on day key, link key and
                // student code; Existing is null where nothing matches. Order is the 1-based
                // position among non-blank imports, so the third non-blank row gets 3 even after
                // blank rows. The query is deferred and re-runs each time it is enumerated.
                var diffQuery = importList
                    .Where(a => !string.IsNullOrEmpty(a.StudentCode) && a.StudentCode.Trim().Length > 0)
                    .GroupJoin(
                        existing,
                        p => new { DayKey = p.CalendarActivityDayID, LinkKey = p.CalendarActivityTeacherRoomLinkID, p.StudentCode },
                        q => new
                        {
                            DayKey = q.CalendarActivityDay.CalendarActivityDayKey,
                            LinkKey = q.CalendarActivityTeacherRoomLink?.CATeacherRoomLinkKey,
                            q.StudentCode
                        },
                        (p, q) => new { Import = p, Existing = q })
                    .SelectMany(a => a.Existing.DefaultIfEmpty(),
                        (a, q) => new
                        {
                            a.Import,
                            Existing = q,
                            Order = importList.Where(p => !string.IsNullOrEmpty(p.StudentCode) && p.StudentCode.Trim().Length > 0).ToList().IndexOf(a.Import) + 1
                        });

                // These tracked edits are written by SaveChangesAsync.
                foreach (var item in diffQuery.Where(p => p.Existing != null))
                    item.Existing.Order = item.Order;

                // Unmatched imports naming a day or link whose keys are all known become new rows.
                // The day id comes from the import's day key, or else from its link's day key; the
                // link id is set only when the import has a link.
                var calActivityTeacherRoolink = diffQuery
                        .Where(p => p.Existing == null && (p.Import.CalendarActivityDayID.HasValue || p.Import.CalendarActivityTeacherRoomLinkID.HasValue) &&
                            (!p.Import.CalendarActivityDayID.HasValue || activityLookup.ContainsKey(p.Import.CalendarActivityDayID)) &&
                            (!p.Import.CalendarActivityTeacherRoomLinkID.HasValue || linkLookup.ContainsKey(p.Import.CalendarActivityTeacherRoomLinkID)))
                        .Select(p => new DO_CalendarActivityStudent
                        {
                            CalendarActivityDayID = p.Import.CalendarActivityDayID != null ? activityLookup[p.Import.CalendarActivityDayID] : p.Import.CalendarActivityTeacherRoomLinkID != null ? activityLookup[activityDayLookup[p.Import.CalendarActivityTeacherRoomLinkID.Value]] : 0,
                            CalendarActivityTeacherRoomLinkID = p.Import.CalendarActivityTeacherRoomLinkID == null ? null : linkLookup[p.Import.CalendarActivityTeacherRoomLinkID],
                            StudentCode = p.Import.StudentCode,
                            Order = p.Order,
                            CreatedBy = UserContext,
                            CreatedOn = DatesAndTimes.Now,
                            EditedBy = UserContext,
                            EditedOn = DatesAndTimes.Now
                        });
                // AddRange enumerates the deferred query, so the rows are built here.
                db.DO_CalendarActivityStudents.AddRange(calActivityTeacherRoolink);
                
                // Adds a day-only row for unmatched imports whose link leads to a known day,
                // unless a new row for that student code on that day already has a positive link
                // id. For example, link L2 missing from linkLookup but mapped to day Id 42 is
                // skipped above and yields here a row on day 42 with no link. Joining
                // calActivityTeacherRoolink re-runs that query, so its rows are compared by value.
                var otherActivityStudents = diffQuery
                    .GroupJoin(
                        calActivityTeacherRoolink,
                        p => p.Import.StudentCode,
                        j => j.StudentCode,
                        (p, j1) => new { p, j1 })
                    .SelectMany(a => a.j1.DefaultIfEmpty(), (a, j) => new { a.p.Import, a.p.Existing, a.p.Order, j })
                    .Where(p => p.Existing == null && p.Import.CalendarActivityTeacherRoomLinkID.HasValue && activityDayLookup.ContainsKey(p.Import.CalendarActivityTeacherRoomLinkID.Value) && activityLookup.ContainsKey(activityDayLookup[p.Import.CalendarActivityTeacherRoomLinkID.Value]) &&
                           !(p.j != null && p.j.CalendarActivityDayID == activityLookup[activityDayLookup[p.Import.CalendarActivityTeacherRoomLinkID.Value]] && (p.j.CalendarActivityTeacherRoomLinkID != null && p.j.CalendarActivityTeacherRoomLinkID > 0)))
                       .Select(p => new DO_CalendarActivityStudent
                       {
                           CalendarActivityDayID = activityLookup[activityDayLookup[p.Import.CalendarActivityTeacherRoomLinkID.Value]],
                           StudentCode = p.Import.StudentCode,
                           Order = p.Order,
                           CreatedBy = UserContext,
                           CreatedOn = DatesAndTimes.Now,
                           EditedBy = UserContext,
                           EditedOn = DatesAndTimes.Now
                       });
                db.DO_CalendarActivityStudents.AddRange(otherActivityStudents);

                // Removes stored rows no import matches, and rows matched only by imports
                // diffQuery dropped for a blank student code.
                db.DO_CalendarActivityStudents.RemoveRange(existing
                    .GroupJoin(
                        importList,
                        p => new { DayKey = p.CalendarActivityDay.CalendarActivityDayKey, LinkKey = p.CalendarActivityTeacherRoomLink?.CATeacherRoomLinkKey, p.StudentCode },
                        q => new { DayKey = q.CalendarActivityDayID, LinkKey = q.CalendarActivityTeacherRoomLinkID, q.StudentCode },
                        (p, q2) => new { Existing = p, Imports = q2 })
                        .SelectMany(a => a.Imports.DefaultIfEmpty(), (a, q) => new { a.Existing, q })
                        .Where(a => a.q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(a.Existing))
                        .Select(a => a.Existing));

                // Commits the order updates, both sets of additions and the removals together.
                await db.SaveChangesAsync();
            }
        }
    }
}
