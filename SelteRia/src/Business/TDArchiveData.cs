/*
 * Reads timetable archives, and the allocations and classes archived under them, for calendars,
 * schools and dates. Every query starts from CalendarArchives, which ties archives to a calendar
 * through its archive group and drops those whose timetable file is recycled or deleted.
 * GetValidArchives then narrows that set to the archive in effect on a date (the latest start on
 * or before it), or to the archives still to come. Most methods that read allocations, classes or
 * ranges first await a DataAccessSecurity check, then open their own primary-connection TDSContext
 * and build their results while it is open. Overloads that take a TDSContext leave its lifetime to
 * the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// The archives published to the calendar's archive group whose timetable file is neither
        /// recycled nor deleted.
        /// </summary>
        private static IQueryable<Archive_TD> CalendarArchives(int calendarId, TDSContext db)
        {
            // The calendar is matched inside an Any subquery rather than loaded first, so an
            // unknown calendarId gives an empty query instead of an error, and the filter stays
            // composable for the joins further down.
            return db.Archive_TDs.Where(a => db.DO_Calendars.Any(c => c.Id == calendarId && c.ArchiveGroupID == a.ArchiveGroupID)
                && !a.TDF.RecycledOn.HasValue && !a.TDF.Deleted);
        }

        /// <summary>
        /// This returns every archive started by the date, not only the one in effect. Its first
        /// element is the same archive GetValidArchive picks, because both sort by start and then
        /// by ID, descending.
        /// </summary>
        public static async Task<IEnumerable<Archive_TD>> GetValidArchivesForDOPublish(int calendarId, DateTime date, TDSContext db)
        {
            // The calendar's archives that start on or before date, newest start first.
            return await CalendarArchives(calendarId, db).Where(a => a.StartDate <= date).OrderByDescending(a => a.StartDate).ThenByDescending(a => a.ID).ToListAsync();
        }

        public static async Task<IEnumerable<Archive_TD>> GetValidArchivesAll(int calendarId, TDSContext db)
        {
            // Every archive of the calendar, future ones included, in descending ID order.
            return await CalendarArchives(calendarId, db).OrderByDescending(a => a.ID).ToListAsync();
        }

        /// <summary>
        /// The archive of the calendar in effect on the date: the one with the latest start on or
        /// before it (the highest ID among those sharing that start); with future set, those
        /// starting after the date, soonest first.
        /// </summary>
        public static IQueryable<Archive_TD> GetValidArchives(int calendarId, DateTime date, TDSContext db, bool future = false)
        {
            IQueryable<Archive_TD> dbt = CalendarArchives(calendarId, db);
            // Example: archives with IDs 5 (Jan 1), 7 (Mar 1), 9 (Mar 1) and 8 (Jun 1). For Apr 15
            // the past branch gives ID 9, since both Mar 1 archives qualify and the higher ID
            // wins; the future branch gives ID 8. For Mar 1 the past branch still gives ID 9,
            // because <= includes the day itself. Only the past branch is capped at one row.
            return future
                ? dbt.Where(p => p.StartDate > date).OrderBy(p => p.StartDate).ThenBy(p => p.ID)
                : dbt.Where(p => p.StartDate <= date).OrderByDescending(p => p.StartDate).ThenByDescending(p => p.ID).Take(1);
        }

        /// <summary>
        /// Every archive of the calendar, for joins.
        /// </summary>
        public static IQueryable<Archive_TD> GetValidArchives(int calendarId, TDSContext db)
        {
            return CalendarArchives(calendarId, db);
        }

        /// <summary>
        /// The archive in effect for the calendar on the date, or null.
        /// </summary>
        public static async Task<Archive_TD> GetValidArchive(int calendarId, DateTime date, TDSContext db)
        {
            // The query is already limited to one row, so this yields that archive, or null when
            // nothing has started by the date.
            return await GetValidArchives(calendarId, date, db).FirstOrDefaultAsync();
        }

        /// <summary>
        /// The parameter order (db before date) is what separates this synchronous overload from
        /// the async one, because C# cannot overload on return type alone.
        /// </summary>
        public static Archive_TD GetValidArchive(int calendarId, TDSContext db, DateTime date)
        {
            return GetValidArchives(calendarId, date, db).FirstOrDefault();
        }

        /// <summary>
        /// An inner join, so calendars whose group has no usable archive are absent. A calendar
        /// appears once per archive, future archives included, in ascending start order.
        /// </summary>
        public static async Task<IEnumerable<CalendarTDArchive>> GetValidArchives_ForSchool(int schoolId, TDSContext db)
        {
            // Each of the school's calendars with every archive of its group, by calendar then
            // archive start.
            var dbt = from cal in db.DO_Calendars
                      join ata in db.Archive_TDs on cal.ArchiveGroupID equals ata.ArchiveGroupID
                      where cal.SchoolID == schoolId && !ata.TDF.RecycledOn.HasValue && !ata.TDF.Deleted
                      orderby cal.Id, ata.StartDate
                      select new CalendarTDArchive { Calendar = cal, Archive = ata };

            return await dbt.ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// An unknown calendar, or one with no usable archives, gives true, because AnyAsync over
        /// an empty set is false.
        /// </summary>
        public static async Task<bool> LinkedArchivesPublished(int calendarId)
        {
            // True when the timetable file of every archive linked to the calendar has been
            // published (none still waits for a publish).
            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false);
            return !await CalendarArchives(calendarId, db).AnyAsync(a => a.TDF.NeedsPublish);
        }

        /// <summary>
        /// Each archive's start and the day before the next archive's start (null for the last),
        /// keyed 0..n-1 in the order given.
        /// </summary>
        private static Dictionary<int, Tuple<DateTime, DateTime?>> ArchiveRanges(IList<Archive_TD> archives, IEnumerable<Archive_TD> order)
        {
            // End dates come from this start-ordered copy, whatever order the keys follow.
            List<Archive_TD> byStart = archives.OrderBy(a => a.StartDate).ThenBy(a => a.ID).ToList();
            Dictionary<int, Tuple<DateTime, DateTime?>> result = new Dictionary<int, Tuple<DateTime, DateTime?>>();
            foreach (Archive_TD archive in order)
            {
                // IndexOf finds an element only when it is equal to an entry of archives, so order
                // must enumerate elements taken from that list.
                int i = byStart.IndexOf(archive);
                // Keys come from result.Count, so they run 0..n-1 in the enumeration order of
                // order. The end is the next start's date minus one day. Example: starts Jan 10
                // and Mar 1 give (Jan 10, Feb 28) and (Mar 1, null). When two archives share a
                // start, the lower ID is followed by one with the same start, so its end falls on
                // the day before its own start.
                result.Add(result.Count, new Tuple<DateTime, DateTime?>(archive.StartDate, i + 1 < byStart.Count ? byStart[i + 1].StartDate.Date.AddDays(-1) : null));
            }
            return result;
        }

        public static async Task<Dictionary<int, Tuple<DateTime, DateTime?>>> GetArchiveRanges(int calendarId, int requestorId)
        {
            // The access check is awaited before any context is opened or any data read.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Future archives are included, so the open-ended last range belongs to the
                // latest-starting archive, even if it has not begun yet.
                List<Archive_TD> archives = (await GetValidArchivesAll(calendarId, db)).ToList();
                // Ranges are numbered 0..n-1 in start order, so a key is a position, not an
                // archive ID.
                return ArchiveRanges(archives, archives.OrderBy(a => a.StartDate).ThenBy(a => a.ID));
            }
        }

        public static async Task<Dictionary<int, Tuple<DateTime, DateTime?>>> GetPublishingArchiveRanges(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Only the keys follow creation order; each end date is still taken from the next
                // archive by start. Example: ID 1 starting Mar 1 and ID 2 starting Jan 1 give key
                // 0 = (Mar 1, null) and key 1 = (Jan 1, Feb 28).
                List<Archive_TD> archives = (await GetValidArchivesAll(calendarId, db)).ToList();
                // Ordering by ID gives the archives keys 0..n-1 in creation order.
                return ArchiveRanges(archives, archives.OrderBy(a => a.ID));
            }
        }

        public static async Task<int> GetValidArchiveID(int calendarId, DateTime date, bool isIntegration = false)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The archive in effect on the date is preferred in every case.
                var validArchive = await GetValidArchives(calendarId, date, db, false).FirstOrDefaultAsync();
                if (validArchive != null)
                {
                    return validArchive.ID;
                }
                else if (isIntegration)
                {
                    // For integrations with nothing in effect yet, the soonest future archive is
                    // taken, ordered by start and then by ID, ascending.
                    var futureArchive = await GetValidArchives(calendarId, date, db, true).FirstOrDefaultAsync();
                    return futureArchive.ID;
                }
            }

            // Reached when no archive is in effect and isIntegration is false, so 0 stands for "no
            // archive".
            return 0;
        }

        /// <summary>
        /// Calendars that share an archive group resolve to the same archive. The ID check keeps
        /// one copy of it, positioned by the first calendar that produced it.
        /// </summary>
        public static async Task<IEnumerable<Archive_TD>> GetValidArchives(int[] calendarIds, DateTime date, TDSContext db)
        {
            // The archive in effect by the date for each calendar in the array; an empty array
            // yields no rows.
            List<Archive_TD> result = new List<Archive_TD>();
            foreach (int calendarId in calendarIds)
            {
                // One query per calendar, run one after another on the shared context.
                Archive_TD archive = await GetValidArchive(calendarId, date, db);
                if (archive != null && !result.Any(a => a.ID == archive.ID)) result.Add(archive);
            }
            return result;
        }

        public static async Task<IEnumerable<ArchiveCalendar>> GetValidArchives(DateTime date, TDSContext db)
        {
            // Every calendar that has an archive in effect by the date, with that archive.
            List<ArchiveCalendar> result = new List<ArchiveCalendar>();
            // Recycled calendars are skipped. Calendar IDs are loaded into a list before the loop,
            // so the per-calendar queries below do not overlap an open reader.
            foreach (int calendarId in await db.DO_Calendars.Where(c => !c.RecycledOn.HasValue).Select(c => c.Id).ToListAsync())
            {
                Archive_TD archive = await GetValidArchive(calendarId, date, db);
                // No deduplication here: two calendars of one group each get an entry carrying the
                // same archive.
                if (archive != null) result.Add(new ArchiveCalendar { CalendarId = calendarId, Archive = archive });
            }

            return result;
        }

        public static async Task<int> Allocations_Count(int tdArchiveId, int userId)
        {
            // The check is made on the archive ID, before counting.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Counts every allocation of the archive; an archive with none, or an unknown ID,
                // gives 0.
                result = db.Archive_Allocations.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Count();
            }

            return result;
        }

        public static async Task<SelteRia.Model.TDArchive.TDS_AllocationsArchive> Allocations_Single(int itemId, int userId)
        {
            // This check takes the allocation's own ID, unlike the list methods, which check the
            // archive.
            await DataAccessSecurity.CanAccessAllocationArchive(itemId, userId);

            SelteRia.Model.TDArchive.TDS_AllocationsArchive result = default;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // At most one row comes back, so the body runs at most once; when no allocation
                // has that ID, result keeps its default value.
                foreach (Archive_Allocation item in db.Archive_Allocations.Where(p => p.ID.Equals(itemId)).OrderBy(p => p.ID).Take(1))
                {
                    result = new TDS_AllocationsArchive(item);
                }
            }

            return result;
        }

        public static async Task<IEnumerable<SelteRia.Model.TDArchive.TDS_AllocationsArchive>> Allocations_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<SelteRia.Model.TDArchive.TDS_AllocationsArchive> result = new List<SelteRia.Model.TDArchive.TDS_AllocationsArchive>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Pages are zero-based: with pageSize 20, page 0 returns rows 1–20 in ID order and
                // page 2 skips 40. A pageSize of 0 returns nothing.
                foreach (Archive_Allocation item in db.Archive_Allocations.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Skip(page * pageSize).Take(pageSize))
                {
                    result.Add(new TDS_AllocationsArchive(item));
                }
            }

            return result;
        }

        public static async Task<IEnumerable<SelteRia.Model.TDArchive.TDS_AllocationsArchive>> Allocations_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<SelteRia.Model.TDArchive.TDS_AllocationsArchive> result = new List<SelteRia.Model.TDArchive.TDS_AllocationsArchive>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // The allocations of the archive in effect on the date, paged by ID.
                var dbt = db.Archive_Allocations.Join(GetValidArchives(calendarId, date, db), et => et.Archive_TDID, p => p.ID, (et, p) => et).OrderBy(et => et.ID).Skip(page * pageSize).Take(pageSize);


                // The join is against a query capped at one archive, so only that archive's
                // allocations come back; if nothing is in effect on the date, the list is empty.
                // The query runs here, inside the using block, while the context is still open.
                foreach (Archive_Allocation item in dbt)
                {
                    result.Add(new TDS_AllocationsArchive(item));
                }
            }

            return result;
        }

        public static async Task<IEnumerable<SelteRia.Model.TDArchive.TDS_AllocationsArchive>> Allocations_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<SelteRia.Model.TDArchive.TDS_AllocationsArchive> result = new List<SelteRia.Model.TDArchive.TDS_AllocationsArchive>();

            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false);
            // The unpaged form of the listing above.
            var dbt = db.Archive_Allocations.Join(GetValidArchives(calendarId, date, db), et => et.Archive_TDID, p => p.ID, (et, p) => et).OrderBy(et => et.ID);

            // The context is declared with using, so it is disposed only when the method returns,
            // after this enumeration.
            foreach (Archive_Allocation item in dbt)
            {
                result.Add(new TDS_AllocationsArchive(item));
            }

            return result;
        }

        public static async Task<int> Classes_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Counts every class of the archive, or gives 0 when there are none.
                result = db.Archive_Classes.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Count();
            }

            return result;
        }

        public static async Task<SelteRia.Model.TDArchive.TDS_ClassesArchive> Classes_Single(int itemId, int userId)
        {
            // This check takes the class's own ID rather than an archive or calendar.
            await DataAccessSecurity.CheckArchiveClassPermission(itemId, userId);

            SelteRia.Model.TDArchive.TDS_ClassesArchive result = default;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Runs at most once; when the ID matches no class, result keeps its default value.
                foreach (Archive_Class item in db.Archive_Classes.Where(p => p.ID.Equals(itemId)).OrderBy(p => p.ID).Take(1))
                {
                    result = new TDS_ClassesArchive(item);
                }
            }

            return result;
        }

        public static async Task<IEnumerable<SelteRia.Model.TDArchive.TDS_ClassesArchive>> Classes_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<SelteRia.Model.TDArchive.TDS_ClassesArchive> result = new List<SelteRia.Model.TDArchive.TDS_ClassesArchive>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Same zero-based paging as the allocation list: page * pageSize rows are skipped.
                foreach (Archive_Class item in db.Archive_Classes.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Skip(page * pageSize).Take(pageSize))
                {
                    result.Add(new TDS_ClassesArchive(item));
                }
            }

            return result;
        }

        public static async Task<IEnumerable<SelteRia.Model.TDArchive.TDS_ClassesArchive>> Classes_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<SelteRia.Model.TDArchive.TDS_ClassesArchive> result = new List<SelteRia.Model.TDArchive.TDS_ClassesArchive>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // The classes of the archive in effect on the date, paged by ID.
                var dbt = db.Archive_Classes.Join(GetValidArchives(calendarId, date, db), et => et.Archive_TDID, p => p.ID, (et, p) => et)
                          .OrderBy(et => et.ID).Skip(page * pageSize).Take(pageSize);


                // The query runs during this loop, inside the using block, and holds at most the
                // classes of the one archive in effect on the date.
                foreach (Archive_Class item in dbt)
                {
                    result.Add(new TDS_ClassesArchive(item));
                }
            }

            return result;
        }

        public static async Task<Dictionary<DateTime, IEnumerable<SelteRia.Model.TDArchive.TDS_ClassesArchive>>> Classes_ListForCalendar(int calendarId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            Dictionary<DateTime, IEnumerable<SelteRia.Model.TDArchive.TDS_ClassesArchive>> result = new Dictionary<DateTime, IEnumerable<SelteRia.Model.TDArchive.TDS_ClassesArchive>>();
            List<SelteRia.Model.TDArchive.TDS_ClassesArchive> collections = new List<SelteRia.Model.TDArchive.TDS_ClassesArchive>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Future archives are included, and the list comes in descending ID order, which
                // decides which archive wins a shared start date below.
                IEnumerable<SelteRia.DBData.Primary.Model.Archive_TD> allValidArchives = await GetValidArchivesAll(calendarId, db);

                foreach (SelteRia.DBData.Primary.Model.Archive_TD archive in allValidArchives)
                {
                    collections = new List<SelteRia.Model.TDArchive.TDS_ClassesArchive>();

                    // ToArray loads each archive's classes before moving on, issuing one query per
                    // archive.
                    foreach (SelteRia.DBData.Primary.Model.Archive_Class item in db.Archive_Classes.Where(p => p.Archive_TDID.Equals(archive.ID)).OrderBy(p => p.ID).ToArray())
                    {
                        collections.Add(new TDS_ClassesArchive(item));

                    }

                    // When two archives start on the same date, the higher ID comes first and
                    // keeps the key; the later ones' classes are dropped. An archive with no
                    // classes still gets an empty list.
                    if (!result.ContainsKey(archive.StartDate))
                    {
                        result.Add(archive.StartDate, collections);
                    }

                }
            }

            return result;
        }

        public static async Task<IEnumerable<SelteRia.Model.TDArchive.TDS_ClassesArchive>> Classes_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<SelteRia.Model.TDArchive.TDS_ClassesArchive> result = new List<SelteRia.Model.TDArchive.TDS_ClassesArchive>();

            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false);

            // The classes of the archive in effect on the date.
            var dbt = db.Archive_Classes.Join(GetValidArchives(calendarId, date, db), et => et.Archive_TDID, p => p.ID, (et, p) => et).OrderBy(et => et.ID);

            // If no archive is in effect on the date, the join is empty and so is the returned
            // list.
            foreach (Archive_Class item in dbt)
            {
                result.Add(new TDS_ClassesArchive(item));
            }


            return result;
        }
    }
}
