/*
 * Reads and reorders archived timetable students, and lists archived timetables for a school or a
 * calendar. Apart from TD_New, each method calls a DataAccessSecurity check with the requesting
 * user's ID before any context is opened. The calendar-level wrappers branch on
 * CheckCalendarAccess(calendarId, userId, false). A true result routes to the same-named overload
 * without a user ID; a false result routes to an awaited overload that takes it. Paged lists treat
 * page as zero-based and sort by ID before skipping, and the two order-update methods change the
 * Order of existing student rows.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public static async Task<IEnumerable<TDS_StudentLessonsArchive>> StudentLessons_ListForCalendarAll(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // When CheckCalendarAccess with false returns true, the overload without a user ID
            // runs and its result is used directly. Otherwise the user-scoped overload is awaited.
            // Both paths pass page and pageSize through unchanged.
            IEnumerable<TDS_StudentLessonsArchive> attendances = await DataAccessSecurity.CheckCalendarAccess(calendarId, userId, false) ?
                Student_ListLessonsForCalendarAll(calendarId, date, page, pageSize) :
                await Student_ListLessonsForCalendarAll(calendarId, date, page, pageSize, userId);

            return attendances;
        }

        public static async Task<IEnumerable<TDS_StudentLessonsArchive>> StudentLessons_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            // Same branch as the paged version, without paging: the result of CheckCalendarAccess
            // picks between the overload that takes no user ID and the awaited one that does.
            IEnumerable<TDS_StudentLessonsArchive> attendances = await DataAccessSecurity.CheckCalendarAccess(calendarId, userId, false) ?
                Student_ListLessonsForCalendar(calendarId, date) :
                await Student_ListLessonsForCalendar(calendarId, date, userId);

            return attendances;
        }

        public static async Task<int> Students_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;
            using (TDSContext db = new TDSContext())
            {
                // The orderby has no effect on the count. The result is the number of student rows
                // whose Archive_TDID equals tdArchiveId, and 0 when the archive has none.
                result =
                    (from d in db.Archive_Students
                     orderby d.ID
                     where d.Archive_TDID.Equals(tdArchiveId)
                     select d).Count();
            }

            return result;
        }

        public static async Task<TDS_StudentsArchive> Students_Single(int itemId, int userId)
        {
            await DataAccessSecurity.CheckStudentsArchiveAccess(itemId, userId);

            // Stays null when no row has itemId, so a missing student gives the caller null rather
            // than an exception.
            TDS_StudentsArchive result = null;
            using (TDSContext db = new TDSContext())
            {
                // Take(1) on an ID filter means this loop body runs at most once.
                foreach (Archive_Student data in (
                                from d in db.Archive_Students
                                orderby d.ID
                                where d.ID.Equals(itemId)
                                select d).Take(1))
                {
                    result = new TDS_StudentsArchive(data);
                }
            }

            return result;
        }

        public static async Task<IEnumerable<TDS_StudentsArchive>> Students_List(int tdArchiveId, int? page, int? pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<TDS_StudentsArchive> result = new List<TDS_StudentsArchive>();
            using (TDSContext db = new TDSContext())
            {
                var query =
                    from d in db.Archive_Students
                    where d.Archive_TDID.Equals(tdArchiveId)
                    select d;

                // Paging applies only when both page and pageSize are given, and page is
                // zero-based: page 2 with pageSize 10 skips 20 rows and returns rows 21 to 30 by
                // ID. If either value is null, all of the archive's students are returned in ID
                // order.
                if (page.HasValue && pageSize.HasValue)
                    query = query.OrderBy(d => d.ID).Skip(page.Value * pageSize.Value).Take(pageSize.Value);
                else
                    query = query.OrderBy(d => d.ID);

                // The query runs when it is enumerated here, so this loop must stay inside the
                // using block that owns the context.
                foreach (Archive_Student data in query)
                {
                    result.Add(new TDS_StudentsArchive(data));
                }
            }

            return result;
        }

        public static async Task<int> Students_CountForCalendar(int calendarId, DateTime date, int userId)
        {
            // Same access branch as the lesson lists; only the false path is awaited.
            return await DataAccessSecurity.CheckCalendarAccess(calendarId, userId, false) ?
                Student_CountForCalendar(calendarId, date) :
                await Student_CountForCalendar(calendarId, date, userId);
        }

        public static async Task<IEnumerable<TDS_StudentsArchive>> Students_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            return await DataAccessSecurity.CheckCalendarAccess(calendarId, userId, false) ?
                Student_ListForCalendar(calendarId, date, page, pageSize) :
                await Student_ListForCalendar(calendarId, date, page, pageSize, userId);
        }

        /// <summary>
        /// Returns the students of each archive that GetValidArchivesAll finds for the calendar,
        /// keyed by the archive's StartDate, with each list sorted by the student Order column.
        /// </summary>
        public static async Task<Dictionary<DateTime, IEnumerable<TDS_StudentsArchive>>> Student_ListForCalendar(int calendarId, int userId)
        {
            // Called without the third argument, so the overload's default applies here, whereas
            // the wrappers pass false.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            Dictionary<DateTime, IEnumerable<TDS_StudentsArchive>> result = new Dictionary<DateTime, IEnumerable<TDS_StudentsArchive>>();
            using (TDSContext db = new TDSContext())
            {
                // The open context is passed in, so the archive lookup and the student queries
                // below share one context.
                var allValidArchives = await GetValidArchivesAll(calendarId, db);
                foreach (Archive_TD archive in allValidArchives)
                {
                    var archiveStudents = new List<TDS_StudentsArchive>();
                    var query =
                       from d in db.Archive_Students
                       orderby d.Order
                       where d.Archive_TDID.Equals(archive.ID)
                       select d;

                    // ToArray loads each archive's students fully before the next archive is
                    // handled.
                    foreach (Archive_Student data in query.ToArray())
                    {
                        archiveStudents.Add(new TDS_StudentsArchive(data));
                    }

                    // When archives share a StartDate, only the students of the first one
                    // enumerated are kept. For two archives starting on the same date, the key
                    // holds the first archive's list and the second list is dropped.
                    if (!result.ContainsKey(archive.StartDate))
                    {
                        result.Add(archive.StartDate, archiveStudents);
                    }
                }
            }

            return result;
        }

        public static async Task<IEnumerable<TDS_StudentsArchive>> Students_ListForCalendar(int calendarId, int userId)
        {
            // On the true branch the overload taking only calendarId is used. On the false branch
            // the date-keyed dictionary is flattened with SelectMany, which drops the dates and
            // keeps each archive's students together in Order sequence.
            return await DataAccessSecurity.CheckCalendarAccess(calendarId, userId, false) ?
                        Student_ListForCalendar(calendarId) :
                        (await Student_ListForCalendar(calendarId, userId)).SelectMany(p => p.Value);
        }

        public static async Task<IEnumerable<TDS_StudentsArchive>> Students_UpdateOrders(IEnumerable<TDS_StudentsArchiveOrder> items, int requestorId)
        {
            List<TDS_StudentsArchive> result = new List<TDS_StudentsArchive>();
            // An empty input returns an empty list without an access check or a database context.
            if (items.Any())
            {
                // All IDs are checked in one call before any row is loaded.
                await DataAccessSecurity.CheckStudentsArchiveAccess(items.Select(p => p.ID).ToArray(), requestorId);
                using (TDSContext db = new TDSContext())
                {
                    var logs = new TypedLogChangeSetCollection<TDS_StudentsArchive>();
                    foreach (var item in items)
                    {
                        // An ID of 0 throws and aborts the whole batch; SaveChangesAsync has not
                        // run yet, so changes to earlier items in the loop are not saved.
                        if (item.ID == 0)
                        {
                            throw new Exception("A new student cannot be updated");
                        }

                        // Single after Take(1) throws when no row has the ID, which likewise
                        // aborts the batch before anything is saved.
                        Archive_Student dItem = (
                                from d in db.Archive_Students
                                where d.ID.Equals(item.ID)
                                select d).Take(1).Single();

                        // The entity is tracked by this context, so SaveChangesAsync below
                        // persists the new order, and the change is logged.
                        TypedLogChangeSet<TDS_StudentsArchive> changeSet = new TypedLogChangeSet<TDS_StudentsArchive>(dItem.ID, dItem.FirstName + " " + dItem.FamilyName, dItem.Code, new TDS_StudentsArchive(dItem));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.Order));
                        logs.Add(changeSet);

                        // This entry is built after LoggedChange has run, so it reflects the row
                        // at that point rather than before the call.
                        result.Add(new TDS_StudentsArchive(dItem));
                    }

                    // Logging runs before the save and receives the same context; if it throws,
                    // none of the order changes are saved.
                    await Log.LogTypedChangeSet<TDS_StudentsArchive>(Log.Operation.Edit, Log.DataType.StudentsArchive, null, null, logs, requestorId, db);
                    // One save commits every item's change together, and only after all items have
                    // passed the checks above.
                    await db.SaveChangesAsync();
                }
            }

            return result;
        }

        public static async Task<IEnumerable<TDS_StudentsArchive>> Students_UpdateOrdersNG(IEnumerable<TDS_StudentsArchive> items, int requestorId)
        {
            // An empty input is returned as is, with no access check and no context.
            if (items.Any())
            {
                int[] ids = items.Select(a => a.ID).ToArray();
                await DataAccessSecurity.CheckStudentsArchiveAccess(ids, requestorId);
                using (TDSContext db = new TDSContext())
                {
                    // One query loads every targeted row, instead of one query per item as in
                    // Students_UpdateOrders.
                    var dbData = (from a in db.Archive_Students
                                  where ids.Contains(a.ID)
                                  orderby a.ID
                                  select a).ToArray();

                    // The inner Join drops input items whose ID has no matching row, so unknown
                    // IDs are ignored rather than reported. If an ID appears twice in items, the
                    // later entry's Order is the one left on the row.
                    foreach (var item in items.Join(dbData, a => a.ID, b => b.ID, (a, b) => new { input = a, exist = b }))
                    {
                        // Only Order is copied onto the tracked row, and no change log is written
                        // here, unlike Students_UpdateOrders.
                        item.exist.Order = item.input.Order;
                    }

                    await db.SaveChangesAsync();
                }
            }

            // The caller's own items are returned rather than reloaded rows, so every field except
            // the saved Order reflects the input.
            return items;
        }

        public static async Task<IEnumerable<TDS_StudentsArchive>> Students_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            // Same access branch as the other calendar wrappers, keyed by date.
            return await DataAccessSecurity.CheckCalendarAccess(calendarId, userId, false) ?
                Student_ListForCalendar(calendarId, date) :
                await Student_ListForCalendar(calendarId, date, userId);
        }

        public static SelteRia.Model.TDArchive.TDArchive TD_New(int schoolId, int userId)
        {
            // Built in memory without opening a context: StartDate is the current time from
            // DatesAndTimes.Now, TDFID is 0 and Comments is empty.
            return new SelteRia.Model.TDArchive.TDArchive(new Archive_TD() { SchoolID = schoolId, StartDate = DatesAndTimes.Now, TDFID = 0, Comments = string.Empty });
        }

        public static async Task<int> TD_Count(int schoolId, int userId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, userId);

            int result = 0;
            using (TDSContext db = new TDSContext())
            {
                // Counts only archives whose TDF has no RecycledOn value; the orderby does not
                // affect the count.
                result =
                    (from d in db.Archive_TDs
                     orderby d.ID
                     where d.SchoolID.Equals(schoolId) && !d.TDF.RecycledOn.HasValue
                     select d).Count();
            }

            return result;
        }

        public static async Task<SelteRia.Model.TDArchive.TDArchive> TD_Single(int itemId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(itemId, userId);

            SelteRia.Model.TDArchive.TDArchive result = null;
            using (TDSContext db = new TDSContext())
            {
                // FirstOrDefaultAsync yields null for an unknown ID, so the method then returns
                // null rather than throwing.
                Archive_TD data = await (
                        from d in db.Archive_TDs
                        where d.ID == itemId
                        select d).FirstOrDefaultAsync();

                if (data != null)
                    result = new SelteRia.Model.TDArchive.TDArchive(data);
            }

            return result;
        }

        public static async Task<IEnumerable<SelteRia.Model.TDArchive.TDArchive>> TD_List(int schoolId, int? page, int? pageSize, int userId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, userId);

            var result = new List<SelteRia.Model.TDArchive.TDArchive>();
            using (var db = new TDSContext())
            {
                var query = from d in db.Archive_TDs
                            where d.SchoolID.Equals(schoolId)
                            select d;

                // Same zero-based paging as Students_List: page 0 with pageSize 25 returns the
                // first 25 archives by ID.
                if (page.HasValue && pageSize.HasValue)
                    query = query.OrderBy(d => d.ID).Skip(page.Value * pageSize.Value).Take(pageSize.Value);
                else
                    query = query.OrderBy(d => d.ID);

                foreach (Archive_TD data in query)
                {
                    result.Add(new SelteRia.Model.TDArchive.TDArchive(data));
                }
            }

            return result;
        }

        public static async Task<IEnumerable<TDS_SystemPublishedFileDetails>> TD_List(int schoolId, int userId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, userId);

            var result = new List<TDS_SystemPublishedFileDetails>();
            // This context is built with explicit connection arguments, unlike the default
            // constructor used by the other methods.
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // The includes load each file with its folder, and each archive group with its
                // campus and term date ranges, for TDS_SystemPublishedFileDetails. Grouping by
                // TDFID and taking the last archive by ID keeps one archive per file, the one with
                // the highest ID: archives 4, 9 and 12 sharing TDFID 3 yield only archive 12.
                var data = await db.Archive_TDs
                    .Include(x => x.TDF).ThenInclude(x => x.Folder)
                    .Include(x => x.ArchiveGroup).ThenInclude(x => x.Campus)
                    .Include(x => x.ArchiveGroup).ThenInclude(x => x.TermDates).ThenInclude(x => x.Ranges)
                    .Where(a => a.SchoolID == schoolId && !a.TDF.RecycledOn.HasValue).OrderBy(a => a.ID)
                    .GroupBy(a => a.TDFID)
                    .Select(g => g.OrderBy(a => a.ID).LastOrDefault())
                    .ToArrayAsync();

                foreach (Archive_TD tdFile in data)
                {
                    result.Add(new TDS_SystemPublishedFileDetails(tdFile));
                }
            }

            return result;
        }
    }
}
