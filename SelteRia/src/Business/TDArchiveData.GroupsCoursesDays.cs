/*
 * Reads archived class groups, courses and days for a caller, either by archive ID or by a
 * calendar and date that GetValidArchive turns into a single archive. Most methods first await a
 * DataAccessSecurity check. Each then opens its own TDSContext on the primary connection, filters
 * one table, orders it by ID and wraps each row in its TDS_*Archive model. Paged methods take a
 * zero-based page number, count methods return the size of the filtered set, and single-item
 * methods return null when no row matches. GetRollClassList builds on the calendar lists: it
 * combines four of them in memory to find the classes tied to one roll class code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Returns the archived classes that can be reached from the roll classes with the given
        /// code, taken from the archive valid on the date. Each of the four lists below comes from
        /// its own call, which repeats the access check and opens its own context. The context
        /// opened here is used only to confirm that the calendar exists.
        /// </summary>
        public static async Task<IEnumerable<TDS_ClassesArchive>> GetRollClassList(int calendarId, DateTime date, string rollClassCode, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<TDS_ClassesArchive> classList = new List<TDS_ClassesArchive>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var calendar = db.DO_Calendars.Where(cal => cal.Id == calendarId).FirstOrDefault();

                // When no DO_Calendars row has this ID, the caller gets an empty list, not null,
                // and none of the archive lists are fetched.
                if (calendar == null)
                {
                    return classList;
                }

                // Page 0 with size 5000 returns at most the first 5000 rows by ID from each
                // source, so the joins below only see those rows.
                var coursesArc = await Courses_ListForCalendar(calendarId, date, 0, 5000, requestorId);
                // The Code filter runs in memory after the page is loaded. Every roll class with a
                // matching code is kept, so several can take part in the join.
                var rollClassArc = (await RollClasses_ListForCalendar(calendarId, date, 0, 5000, requestorId)).Where(x => x.Code == rollClassCode).ToList();
                var classGroupArc = await ClassGroups_ListForCalendar(calendarId, date, 0, 5000, requestorId);
                var classArc = await Classes_ListForCalendar(calendarId, date, 0, 5000, requestorId);

                // Links class group to course on course.ClassGroupID, then to roll class on
                // group.RollClassID, then to class on course.ClassID, and keeps only the class.
                // For example, a class reached through two courses whose groups both point at a
                // matching roll class comes out of the joins twice. Distinct drops the repeat
                // because both entries are the same object from classArc.
                classList = classGroupArc.Join(coursesArc, cg => cg.ID, ac => ac.ClassGroupID, (cg, ac) => new { cg, ac })
                                            .Join(rollClassArc, a => a.cg.RollClassID, arc => arc.ID, (a, arc) => new {a, arc})
                                            .Join(classArc, a => a.a.ac.ClassID, acl => acl.ID, (a, acl) => acl)
                                            .Distinct().ToList();
            }

            return classList;
        }

        #region ClassGroups

        /// <summary>
        /// Counts the class group rows stored under the given archive ID. The result is 0 when
        /// there are none.
        /// </summary>
        public static async Task<int> ClassGroups_Count(int tdArchiveId, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the records
                result = db.Archive_ClassGroups
                            .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                            .OrderBy(p => p.ID)
                            .Count();
            }
            return result;
        }

        /// <summary>
        /// Checks access for this one ID, passed as a single-element array, then returns the class
        /// group with that ID. Take(1) means the loop runs at most once, and the result stays null
        /// when nothing matches.
        /// </summary>
        public static async Task<TDS_ClassGroupsArchive> ClassGroups_Single(int itemId, int userId)
        {
            // permission check
            await DataAccessSecurity.TestClassGroupArchivesSecurity(userId, new int[] { itemId });

            TDS_ClassGroupsArchive result = null;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the records
                foreach (var item in db.Archive_ClassGroups
                             .Where(p => p.ID.Equals(itemId))
                             .OrderBy(p => p.ID)
                             .Take(1))
                {
                    result = new TDS_ClassGroupsArchive(item);
                }
            }
            return result;
        }
        /// <summary>
        /// Pages run over ID order and start at zero. For example, page 2 with pageSize 25 skips 50
        /// rows and returns rows 51 to 75. A page past the end gives an empty list.
        /// </summary>
        public static async Task<IEnumerable<TDS_ClassGroupsArchive>> ClassGroups_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<TDS_ClassGroupsArchive> result = new List<TDS_ClassGroupsArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the records
                foreach (var item in db.Archive_ClassGroups
                             .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                             .OrderBy(p => p.ID)
                             .Skip(page * pageSize)
                             .Take(pageSize))
                {
                    result.Add(new TDS_ClassGroupsArchive(item));
                }
            }
            return result;
        }
        /// <summary>
        /// Resolves the calendar and date to one archive and returns a page of its class groups.
        /// When no archive is valid for the date, the result is an empty list rather than null.
        /// </summary>
        public static async Task<IEnumerable<TDS_ClassGroupsArchive>> ClassGroups_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_ClassGroupsArchive> result = new List<TDS_ClassGroupsArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the valid archive
                Archive_TD? validArchive = await GetValidArchive(calendarId, date, db);

                // Returning here skips the query entirely. Without this check, reading
                // validArchive.ID in the filter would fail on null.
                if (validArchive == null)
                {
                    return result;
                }

                // get the records
                foreach (var item in db.Archive_ClassGroups
                             .Where(p => p.Archive_TDID.Equals(validArchive.ID))
                             .OrderBy(p => p.ID)
                             .Skip(page * pageSize)
                             .Take(pageSize))
                {
                    result.Add(new TDS_ClassGroupsArchive(item));
                }
            }
            return result;
        }
        /// <summary>
        /// Unpaged overload that returns every class group of the resolved archive in ID order.
        /// </summary>
        public static async Task<IEnumerable<TDS_ClassGroupsArchive>> ClassGroups_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_ClassGroupsArchive> result = new List<TDS_ClassGroupsArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the valid archive
                Archive_TD? validArchive = await GetValidArchive(calendarId, date, db);

                if (validArchive == null)
                {
                    return result;
                }

                // get the records
                foreach (var item in db.Archive_ClassGroups
                             .Where(p => p.Archive_TDID.Equals(validArchive.ID))
                             .OrderBy(p => p.ID))
                {
                    result.Add(new TDS_ClassGroupsArchive(item));
                }
            }
            return result;
        }

        #endregion

        #region Courses

        /// <summary>
        /// Counts the course rows stored under the given archive ID.
        /// </summary>
        public static async Task<int> Courses_Count(int tdArchiveId, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the records
                result = db.Archive_Courses
                            .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                            .OrderBy(p => p.ID)
                            .Count();
            }
            return result;
        }
        /// <summary>
        /// Returns the Course single
        /// </summary>
        public static async Task<TDS_CoursesArchive> Courses_Single(int itemId, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckCoursesArchiveAccess(itemId, userId);

            // Access is checked against the course ID itself, not against an archive ID. The
            // result stays null when no course row has the ID.
            TDS_CoursesArchive result = null;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the records
                foreach (var item in db.Archive_Courses
                             .Where(p => p.ID.Equals(itemId))
                             .OrderBy(p => p.ID)
                             .Take(1))
                {
                    result = new TDS_CoursesArchive(item);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the Course table records according to the specified parameters
        /// </summary>
        public static async Task<IEnumerable<TDS_CoursesArchive>> Courses_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            // Zero-based paging in ID order, the same as ClassGroups_List.
            List<TDS_CoursesArchive> result = new List<TDS_CoursesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the records
                foreach (var item in db.Archive_Courses
                             .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                             .OrderBy(p => p.ID)
                             .Skip(page * pageSize)
                             .Take(pageSize))
                {
                    result.Add(new TDS_CoursesArchive(item));
                }
            }
            return result;
        }
        /// <summary>
        /// GetRollClassList calls this with page 0 and size 5000. It returns an empty list when
        /// GetValidArchive finds no archive for the date.
        /// </summary>
        public static async Task<IEnumerable<TDS_CoursesArchive>> Courses_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_CoursesArchive> result = new List<TDS_CoursesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the valid archive
                Archive_TD? validArchive = await GetValidArchive(calendarId, date, db);

                if (validArchive == null)
                {
                    return result;
                }

                // get the records
                foreach (var item in db.Archive_Courses
                             .Where(p => p.Archive_TDID.Equals(validArchive.ID))
                             .OrderBy(p => p.ID)
                             .Skip(page * pageSize)
                             .Take(pageSize))
                {
                    result.Add(new TDS_CoursesArchive(item));
                }
            }
            return result;
        }
        /// <summary>
        /// Unpaged overload that returns all courses of the resolved archive in ID order.
        /// </summary>
        public static async Task<IEnumerable<TDS_CoursesArchive>> Courses_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_CoursesArchive> result = new List<TDS_CoursesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the valid archive
                Archive_TD? validArchive = await GetValidArchive(calendarId, date, db);

                if (validArchive == null)
                {
                    return result;
                }

                // get the records
                foreach (var item in db.Archive_Courses
                             .Where(p => p.Archive_TDID.Equals(validArchive.ID))
                             .OrderBy(p => p.ID))
                {
                    result.Add(new TDS_CoursesArchive(item));
                }
            }
            return result;
        }

        #endregion

        #region Days

        /// <summary>
        /// Counts the day rows stored under the given archive ID.
        /// </summary>
        public static async Task<int> Days_Count(int tdArchiveId, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the records
                result = db.Archive_Days
                            .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                            .OrderBy(p => p.ID)
                            .Count();
            }
            return result;
        }
        /// <summary>
        /// Checks access through CheckDaysArchiveAccess using the day ID. It returns null when the
        /// ID has no row.
        /// </summary>
        public static async Task<TDS_DaysArchive> Days_Single(int itemId, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckDaysArchiveAccess(itemId, userId);

            TDS_DaysArchive result = null;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the records
                foreach (var item in db.Archive_Days
                             .Where(p => p.ID.Equals(itemId))
                             .OrderBy(p => p.ID)
                             .Take(1))
                {
                    result = new TDS_DaysArchive(item);
                }
            }
            return result;
        }
        /// <summary>
        /// Page and pageSize are optional, and paging applies only when both have values. If only
        /// one is passed, all days of the archive are returned. Rows always come in ID order; for
        /// example, page 1 with pageSize 7 returns the 8th to 14th days.
        /// </summary>
        public static async Task<IEnumerable<TDS_DaysArchive>> Days_List(int tdArchiveId, int? page, int? pageSize, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<TDS_DaysArchive> result = new List<TDS_DaysArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the records
                var query = db.Archive_Days
                            .Where(p => p.Archive_TDID.Equals(tdArchiveId));

                if (page.HasValue && pageSize.HasValue)
                    query = query.OrderBy(d => d.ID).Skip(page.Value * pageSize.Value).Take(pageSize.Value);
                else
                    query = query.OrderBy(d => d.ID);

                foreach (var item in query)
                {
                    result.Add(new TDS_DaysArchive(item));
                }
            }
            return result;
        }
        /// <summary>
        /// Selects days from every archive whose parent Archive_TD row carries the given
        /// ArchiveGroupID, reaching that value through the navigation property. Paging is applied
        /// once, across all matching archives together, in day ID order.
        /// </summary>
        public static async Task<IEnumerable<TDS_DaysArchive>> Days_ListForGroup(int archiveGroupId, int page, int pageSize, int userId)
        {
            List<TDS_DaysArchive> result = new List<TDS_DaysArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (var item in db.Archive_Days
                                .Where(p => p.Archive_TD.ArchiveGroupID.Equals(archiveGroupId))
                                .OrderBy(p => p.ID)
                                .Skip(page * pageSize)
                                .Take(pageSize))
                {
                    result.Add(new TDS_DaysArchive(item));
                }
            }

            return result;
        }
        /// <summary>
        /// Paged days of the single archive GetValidArchive picks for the calendar and date. The
        /// result is empty when no archive is valid.
        /// </summary>
        public static async Task<IEnumerable<TDS_DaysArchive>> Days_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // permission check
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_DaysArchive> result = new List<TDS_DaysArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // get the valid archive
                Archive_TD? validArchive = await GetValidArchive(calendarId, date, db);

                if (validArchive == null)
                {
                    return result;
                }

                // get the records
                foreach (var item in db.Archive_Days
                             .Where(p => p.Archive_TDID.Equals(validArchive.ID))
                             .OrderBy(p => p.ID)
                             .Skip(page * pageSize)
                             .Take(pageSize))
                {
                    result.Add(new TDS_DaysArchive(item));
                }
            }

            return result;
        }
        /// <summary>
        /// Groups days by archive: every archive that GetValidArchivesAll returns for the calendar
        /// becomes one entry, keyed by its StartDate. An archive with no days still gets a key,
        /// mapped to an empty list.
        /// </summary>
        public static async Task<Dictionary<DateTime, IEnumerable<TDS_DaysArchive>>> Days_ListForCalendar(int calendarId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            Dictionary<DateTime, IEnumerable<TDS_DaysArchive>> result = new Dictionary<DateTime, IEnumerable<TDS_DaysArchive>>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var allValidArchives = await GetValidArchivesAll(calendarId, db);

                foreach (var archive in allValidArchives)
                {
                    List<TDS_DaysArchive> collections = new List<TDS_DaysArchive>();

                    // ToArray reads this archive's day rows in full before they are wrapped, one
                    // query per archive.
                    foreach (var item in db.Archive_Days
                                .Where(p => p.Archive_TDID.Equals(archive.ID))
                                .OrderBy(p => p.ID).ToArray())
                    {
                        collections.Add(new TDS_DaysArchive(item));
                    }

                    // When two archives share a StartDate, only the first one enumerated keeps its
                    // entry. The days of the later archive are read but discarded, and Add never
                    // meets a duplicate key.
                    if (!result.ContainsKey(archive.StartDate))
                    {
                        result.Add(archive.StartDate, collections);
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
