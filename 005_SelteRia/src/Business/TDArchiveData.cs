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
        public static async Task<IEnumerable<Archive_TD>> GetValidArchivesForDOPublish(int calendarId, DateTime date, TDSContext db)
        {
            // Returns "Reflected" archives linked to the calendar whose EffectiveDate is on or
            // before date. Distinct after the ordering may lose the order in SQL, so callers
            // should not rely on newest-first.
            var dbt = db.Archive_TDs.Join(db.Archive_Calendars, et => et.ID, p => p.Archive_TDID, (et, p) => new { et, p }).Where(ds => ds.p.CalendarID.Equals(calendarId) && ds.et.State.Equals("Reflected") && ds.et.EffectiveDate.CompareTo(date) <= 0).OrderByDescending(ds => ds.et.State).ThenByDescending(p => p.et.ID).Select(m => m.et);

            return await dbt.Distinct().ToListAsync();
        }

        public static async Task<IEnumerable<Archive_TD>> GetValidArchivesAll(int calendarId, TDSContext db)
        {
            // Same as the dated query with no EffectiveDate limit: every "Reflected" archive
            // linked to the calendar, future ones included.
            var dbt = db.Archive_TDs.Join(db.Archive_Calendars, et => et.ID, p => p.Archive_TDID, (et, p) => new { et, p }).Where(ds => ds.p.CalendarID.Equals(calendarId) && ds.et.State.Equals("Reflected")).OrderByDescending(ds => ds.et.State).ThenByDescending(p => p.et.ID).Select(m => m.et);
            return await dbt.Distinct().ToListAsync();
        }

        /// <summary>
        /// The "Reflected" archives linked to the calendar that are in effect by the date, newest
        /// first; with future set, those taking effect after the date, soonest first.
        /// </summary>
        public static IQueryable<Archive_TD> GetValidArchives(int calendarId, DateTime date, TDSContext db, bool future = false)
        {
            var dbt = db.Archive_TDs.Join(db.Archive_Calendars, et => et.ID, p => p.Archive_TDID, (et, p) => new { et, p }).Where(ds => ds.p.CalendarID.Equals(calendarId) && ds.et.State.Equals("Reflected") && (future ? ds.et.EffectiveDate.CompareTo(date) > 0 : ds.et.EffectiveDate.CompareTo(date) <= 0)).Select(m => m.et).Distinct();
            return future ? dbt.OrderBy(p => p.EffectiveDate).ThenBy(p => p.ID) : dbt.OrderByDescending(p => p.ID);
        }

        /// <summary>
        /// The archive in effect for the calendar on the date, or null.
        /// </summary>
        public static async Task<Archive_TD> GetValidArchive(int calendarId, DateTime date, TDSContext db)
        {
            return await GetValidArchives(calendarId, date, db).FirstOrDefaultAsync();
        }

        public static Archive_TD GetValidArchive(int calendarId, TDSContext db, DateTime date)
        {
            return GetValidArchives(calendarId, date, db).FirstOrDefault();
        }

        public static async Task<IEnumerable<CalendarTDArchive>> GetValidArchives_ForSchool(int schoolId, TDSContext db)
        {
            // The inner query limits archive calendars to those with a school row for schoolId; a
            // calendar with several matching school rows appears once per row.
            var dbt = from ata in db.Archive_TDs
                      join ac in db.Archive_Calendars on ata.ID equals ac.Archive_TDID
                      join ase in (from asc in db.Archive_Schools
                                   join aci in db.Archive_Calendars on asc.Archive_CalendarID equals aci.ID
                                   where asc.SchoolID.Equals(schoolId)
                                   select asc) on ac.ID equals ase.Archive_CalendarID
                      orderby ata.State,ac.Archive_TDID
                      select new { ac.ID,ac.Archive_TDID, ata.CurrentVersion, ata.CreatedOn, ac.CalendarID, ata.Name, ata.State };

            var result = await dbt.ToListAsync().ConfigureAwait(false); ;
            List<CalendarTDArchive> finalResult = new List<CalendarTDArchive>();

            foreach ( var item in result)
            {
                CalendarTDArchive p = new CalendarTDArchive
                {
                    ArchiveCalendarId = item.ID,
                    ArchiveTDId = item.Archive_TDID,
                    CurrentVersion = item.CurrentVersion,
                    CreatedById = item.CreatedOn,
                    CalendarId = item.CalendarID,
                    Name = item.Name,
                    VersionState = item.State,
                };
                finalResult.Add(p);
            }

            return finalResult;
        }

        public static async Task<bool> LinkedArchivesPublished(int calendarId)
        {
            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false);
            var archiveCalendars = await db.Archive_Calendars
                .Where(p => p.CalendarID == calendarId)
                .ToListAsync();

            IEnumerable<Archive_TD> validArchives = await GetValidArchivesAll(calendarId, db);

            foreach (Archive_Calendar archiveCalendar in archiveCalendars)
            {
                // validArchives holds only archives in state "Reflected", so this check against
                // "publish" fails for any archive calendar row; an empty archiveCalendars list is
                // the only path to true.
                if (!validArchives.Any(p => p.ID == archiveCalendar.Archive_TDID && p.State == "publish"))
                {
                    return false;
                }
            }

            return true;
        }

        public static async Task<Dictionary<int, Tuple<DateTime, DateTime?>>> GetArchiveRanges(int calendarId, int requestorId)
        {
            // The access check comes first, so a requester without calendar access reaches no
            // data.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            Dictionary<int, Tuple<DateTime, DateTime?>> result = new Dictionary<int, Tuple<DateTime, DateTime?>>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                IEnumerable<SelteRia.DBData.Primary.Model.Archive_TD> allValidArchives = await GetValidArchivesAll(calendarId, db);
                // Ranges are numbered 0..n-1 in Name order, so a key is a position, not an archive
                // ID; renaming archives changes which key a range gets.
                var archives = allValidArchives.OrderBy(et => et.Name).Select(p => new Tuple<DateTime, DateTime?>(p.StartDate, p.EndDate)).ToList();

                for (int i = 0; i <= allValidArchives.Count() - 1; i++)
                {
                    result.Add(i, archives[i]);
                }
            }

            return result;
        }

        public static async Task<Dictionary<int, Tuple<DateTime, DateTime?>>> GetPublishingArchiveRanges(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            Dictionary<int, Tuple<DateTime, DateTime?>> result = new Dictionary<int, Tuple<DateTime, DateTime?>>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                var dbt = db.Publishings.Where(et => et.Processing == false && et.ProcessingComplete == false && et.CalendarID.Equals(calendarId));
                var publishingArchives = await dbt.ToListAsync();

                // Ordering by ID gives the pending publishings keys 0..n-1 in creation order; only
                // rows neither processing nor complete are included.
                var archives = publishingArchives.OrderBy(et => et.ID).Select(p => new Tuple<DateTime, DateTime?>(p.TODStartDate, p.TODEndDate)).ToList();

                for (int i = 0; i <= publishingArchives.Count() - 1; i++)
                {
                    result.Add(i, archives[i]);
                }
            }
            return result;
        }

        public static async Task<int> GetValidArchiveID(int calendarId, DateTime date, bool isIntegration = false)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var validArchive = await GetValidArchives(calendarId, date, db, false).FirstOrDefaultAsync();
                if (validArchive != null)
                {
                    return validArchive.ID;
                }
                else if (isIntegration)
                {
                    var futureArchive = await GetValidArchives(calendarId, date, db, true).FirstOrDefaultAsync();
                    // When no archive is in effect by the date, a future one is taken for
                    // integrations; if that query is also empty, futureArchive is null and reading
                    // ID throws NullReferenceException.
                    return futureArchive.ID;
                }
            }

            return 0;
        }

        public static async Task<IEnumerable<Archive_TD>> GetValidArchives(int[] calendarIds, DateTime date, TDSContext db)
        {
            // Like the single-calendar query, but a calendar id in the array matches any archive
            // linked to it; an empty array yields no rows.
            var dbt = db.Archive_TDs.Join(db.Archive_Calendars, et => et.ID, p => p.Archive_TDID, (et, p) => new { et, p }).Where(ds => calendarIds.Contains(ds.p.CalendarID) && ds.et.State.Equals("Reflected") && ds.et.EffectiveDate.CompareTo(date) <= 0).OrderByDescending(ds => ds.et.State).ThenByDescending(p => p.et.ID).Select(m => m.et);

            return await dbt.Distinct().ToListAsync();
        }

        public static async Task<IEnumerable<ArchiveCalendar>> GetValidArchives(DateTime date, TDSContext db)
        {
            var dbt = db.Archive_TDs.Join(db.Archive_Calendars, et => et.ID, p => p.Archive_TDID, (et, p) => new { et, p }).Where(ds => ds.et.State.Equals("Reflected") && ds.et.EffectiveDate.CompareTo(date) <= 0).OrderByDescending(ds => ds.et.State).ThenByDescending(p => p.et.ID).Select(m => m.p);

            IEnumerable<int> archiveCalendars = await dbt.Select(p => p.CalendarID).Distinct().ToListAsync();
            Calendar[] onlineCalendars = TDSContext.Current.Calendars.Where(p => archiveCalendars.Contains(p.ID)).ToArray();

            // Every calendar id found in an archive must still be in Calendars; if one is missing
            // the counts differ and the whole call fails instead of returning a partial list.
            if (onlineCalendars.Count() != archiveCalendars.Count())
            {
                throw new ArgumentException("Some calendars have been removed.");
            }

            List<ArchiveCalendar> result = new List<ArchiveCalendar>();

            foreach (Calendar onlineCalendar in onlineCalendars)
            {
                int calendarId = onlineCalendar.ID;
                // Min and Max below throw InvalidOperationException when verifiableTimeline is
                // empty, so each calendar must have at least one verified item.
                IEnumerable<CalendarItem> verifiableTimeline = await CalendarControl.VerifyCalendarItems(onlineCalendar.GetAllCalendarItems(), onlineCalendar.SchoolDBIDint);

                // dbt is descending by archive ID, so this takes the highest archive ID for the
                // calendar; 0 comes back only if no row matches.
                int archiveId = await dbt.Where(p => p.CalendarID == calendarId).Select(p => p.Archive_TDID).FirstOrDefaultAsync();

                result.Add(new ArchiveCalendar(calendarId, archiveId, onlineCalendar.Name, verifiableTimeline.Min(p => p.StartDate), verifiableTimeline.Max(p => p.EndDate)));
            }

            return result;
        }

        public static async Task<int> Allocations_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Count runs synchronously in the database despite the async signature; the
                // OrderBy has no effect on the count.
                result = db.Archive_Allocations.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Count();
            }

            return result;
        }

        public static async Task<SelteRia.Model.TDArchive.TDS_AllocationsArchive> Allocations_Single(int itemId, int userId)
        {
            await DataAccessSecurity.CanAccessAllocationArchive(itemId, userId);

            SelteRia.Model.TDArchive.TDS_AllocationsArchive result = default;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Take(1) on the primary key yields at most one row; when none matches, result
                // stays null.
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
                // page is zero-based: page 2 with pageSize 50 skips 100 rows and returns rows 101
                // to 150 by ID. A large page times pageSize can overflow int.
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
                IEnumerable<SelteRia.DBData.Primary.Model.Archive_TD> allValidArchives = await GetValidArchivesAll(calendarId, db);

                // allValidArchives is an in-memory list, so Any over it inside the query depends
                // on EF Core translating it into SQL; if it cannot, the query throws when
                // enumerated. Paging applies after the join, so one allocation with several
                // matching date rows takes more than one slot on a page.
                var dbt = db.Archive_Allocations.Where(et => allValidArchives.Any(m => m.ID == et.Archive_TDID)).Join(db.Archive_TDDates.Where(t => t.WorkingOn.CompareTo(date) == 0), et => et.Archive_TDID, p => p.Archive_TD.ID, (et, p) => new { et, p }).OrderBy(ds => ds.et.ID).Skip(page * pageSize).Take(pageSize).Select(m => m.et);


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
            IEnumerable<SelteRia.DBData.Primary.Model.Archive_TD> allValidArchives = await GetValidArchivesAll(calendarId, db);

            // The unpaged form of the listing above; all matching allocations are loaded, repeated
            // once per matching date row.
            var dbt = db.Archive_Allocations.Where(et => allValidArchives.Any(m => m.ID == et.Archive_TDID)).Join(db.Archive_TDDates.Where(t => t.WorkingOn.CompareTo(date) == 0), et => et.Archive_TDID, p => p.Archive_TD.ID, (et, p) => new { et, p }).OrderBy(ds => ds.et.ID).Select(m => m.et);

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
                result = db.Archive_Classes.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Count();
            }

            return result;
        }

        public static async Task<SelteRia.Model.TDArchive.TDS_ClassesArchive> Classes_Single(int itemId, int userId)
        {
            await DataAccessSecurity.CheckArchiveClassPermission(itemId, userId);

            SelteRia.Model.TDArchive.TDS_ClassesArchive result = default;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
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
                IEnumerable<SelteRia.DBData.Primary.Model.Archive_TD> allValidArchives = await GetValidArchivesAll(calendarId, db);

                // Classes are joined to every allocation of the same archive, not only their own,
                // so each class repeats once per allocation in that archive and again per matching
                // date row. Skip and Take count those repeated rows, not distinct classes.
                var dbt = db.Archive_Classes.Where(et => allValidArchives.Any(m => m.ID == et.Archive_TDID)).Join(db.Archive_Allocations, et => et.Archive_TDID, p => p.Archive_TDID, (et, p) => new { et, p })
                          .Join(db.Archive_TDDates.Where(t => t.WorkingOn.CompareTo(date) == 0), o => o.et.Archive_TDID, e => e.Archive_TDID, (o, e) => new { o, e })
                          .OrderBy(ds => ds.o.et.ID).Skip(page * pageSize).Take(pageSize).Select(m => m.o.et);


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
                IEnumerable<SelteRia.DBData.Primary.Model.Archive_TD> allValidArchives = await GetValidArchivesAll(calendarId, db);

                foreach (SelteRia.DBData.Primary.Model.Archive_TD archive in allValidArchives)
                {
                    collections = new List<SelteRia.Model.TDArchive.TDS_ClassesArchive>();

                    // Classes are queried once per archive, one round trip each, and materialised
                    // by ToArray before the next archive is read.
                    foreach (SelteRia.DBData.Primary.Model.Archive_Class item in db.Archive_Classes.Where(p => p.Archive_TDID.Equals(archive.ID)).OrderBy(p => p.ID).ToArray())
                    {
                        collections.Add(new TDS_ClassesArchive(item));

                    }

                    // Archives are keyed by StartDate, and the first one seen for a date wins;
                    // allValidArchives comes in descending ID order, so the highest ID among
                    // archives sharing a start date is kept and the rest are dropped.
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
            IEnumerable<SelteRia.DBData.Primary.Model.Archive_TD> allValidArchives = await GetValidArchivesAll(calendarId, db);

            var archiveIds = allValidArchives.Select(p => p.ID).ToList();

            var allClasses = db.Archive_Classes.Where(p => archiveIds.Contains(p.Archive_TDID)).ToList();

            // allClasses is already in memory, so this join runs in LINQ to Objects: each class is
            // matched against Archive_Allocations and Archive_TDDates as enumerated sets. A class
            // is kept only when its allocation exists in the same archive and that archive has a
            // date row equal to the given date.
            var dbt = from classItem in allClasses
                      join allocationItem in db.Archive_Allocations
                      on new { classItem.Archive_TDID, classItem.Archive_AllocationID } equals new { allocationItem.Archive_TDID, Archive_AllocationID = allocationItem.ID }
                      join tdDateItem in db.Archive_TDDates
                      on allocationItem.Archive_TDID equals tdDateItem.Archive_TDID
                      where tdDateItem.WorkingOn.CompareTo(date) == 0
                      select new Archive_Class
                      {
                          // Only ID, Archive_TDID and Archive_AllocationID are copied into the new
                          // Archive_Class; every other property keeps its default before it
                          // reaches TDS_ClassesArchive.
                          ID = classItem.ID,
                          Archive_TDID = classItem.Archive_TDID,
                          Archive_AllocationID = classItem.Archive_AllocationID
                      };


            foreach (Archive_Class item in dbt)
            {
                result.Add(new TDS_ClassesArchive(item));
            }


            return result;
        }
    }
}
