/*
 * Reads archived timetable rows (meetings, meeting teachers, meeting unavailables, MRCG class
 * groups, MRCGs, periods and roll classes) from the database and wraps each entity in its matching
 * TDS_*Archive object. Every method first awaits a DataAccessSecurity check for the caller's
 * userId, then opens its own TDSContext, builds one LINQ query and enumerates it before the
 * context is disposed. Rows are scoped by a single archive ID, by the archives GetValidArchives
 * yields for a calendar and date, or by a teacher. Paging is zero-based through Skip(page *
 * pageSize).Take(pageSize). Where an entity has both a _Count and an archive-scoped _List, they
 * share the same Where filter, so the count can be used to work out the number of pages.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Returns one page of meetings for a single archive, ordered by ID so that consecutive
        /// pages neither overlap nor skip rows. For example, page 2 with pageSize 25 skips 50 rows
        /// and returns rows 51 to 75, or fewer on the last page.
        /// </summary>
        public static async Task<IEnumerable<TDS_MeetingsArchive>> Meetings_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            // The access check is awaited before the context is created, so no query for this
            // archive runs until the check has completed.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<TDS_MeetingsArchive> result = new List<TDS_MeetingsArchive>();

            using (var db = new TDSContext())
            {
                // The query is only composed here and runs when the foreach enumerates it, so
                // enumeration has to stay inside the using block that disposes the context.
                var query = db.Archive_Meetings.Where(p => p.Archive_TDID.Equals(tdArchiveId))
                                               .OrderBy(p => p.ID)
                                               .Skip(page * pageSize)
                                               .Take(pageSize);

                foreach (var item in query)
                {
                    // Each entity is converted while the query is still being read, so the caller
                    // gets plain TDS objects rather than tracked entities.
                    result.Add(new TDS_MeetingsArchive(item));
                }
            }

            return result;
        }
        /// <summary>
        /// Calendar variant: meetings from every archive that GetValidArchives yields for the
        /// calendar and date are flattened and then ordered by meeting ID. A single page can
        /// therefore mix rows from several archives.
        /// </summary>
        public static async Task<IEnumerable<TDS_MeetingsArchive>> Meetings_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // Access is checked against the calendar rather than an archive, because the archive
            // IDs come from GetValidArchives inside the query.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_MeetingsArchive> result = new List<TDS_MeetingsArchive>();

            using (var db = new TDSContext())
            {
                var query = Business.TDArchiveData.GetValidArchives(calendarId, date, db)
                                                  .SelectMany(p => p.Archive_Meetings)
                                                  .OrderBy(p => p.ID)
                                                  .Skip(page * pageSize)
                                                  .Take(pageSize);

                foreach (var meeting in query)
                {
                    result.Add(new TDS_MeetingsArchive(meeting));
                }
            }

            return result;
        }

        /// <summary>
        /// Counts meeting-teacher links whose meeting belongs to the archive, reaching Archive_TDID
        /// through the Meeting navigation. The OrderBy does not change the count and only mirrors
        /// MeetingTeachers_List.
        /// </summary>
        public static async Task<int> MeetingTeachers_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;

            using (var db = new TDSContext())
            {
                var query = db.Archive_MeetingTeachers.Where(p => p.Meeting.Archive_TDID.Equals(tdArchiveId))
                                               .OrderBy(p => p.MeetingID).ThenBy(p => p.TeacherID);

                // Count executes the query on the database immediately, while the context is still
                // open.
                result = query.Count();
            }

            return result;
        }
        /// <summary>
        /// Pages meeting-teacher links for one archive. The order is composite because one meeting
        /// can have several teachers, and ordering by MeetingID alone would leave ties whose order
        /// across pages is not fixed.
        /// </summary>
        public static async Task<IEnumerable<TDS_MeetingTeachersArchive>> MeetingTeachers_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<TDS_MeetingTeachersArchive> result = new List<TDS_MeetingTeachersArchive>();

            using (var db = new TDSContext())
            {
                var query = db.Archive_MeetingTeachers.Where(p => p.Meeting.Archive_TDID.Equals(tdArchiveId))
                                               .OrderBy(p => p.MeetingID).ThenBy(p => p.TeacherID)
                                               .Skip(page * pageSize)
                                               .Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_MeetingTeachersArchive(item));
                }
            }

            return result;
        }
        /// <summary>
        /// The two SelectMany calls walk from valid archives to their meetings and then to each
        /// meeting's teacher links before ordering and paging the combined set.
        /// </summary>
        public static async Task<IEnumerable<TDS_MeetingTeachersArchive>> MeetingTeachers_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_MeetingTeachersArchive> result = new List<TDS_MeetingTeachersArchive>();

            using (var db = new TDSContext())
            {
                var query = Business.TDArchiveData.GetValidArchives(calendarId, date, db)
                                             .SelectMany(p => p.Archive_Meetings).SelectMany(p => p.Archive_MeetingTeachers)
                                             .OrderBy(p => p.MeetingID).ThenBy(p => p.TeacherID)
                                             .Skip(page * pageSize)
                                             .Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_MeetingTeachersArchive(item));
                }
            }

            return result;
        }
        /// <summary>
        /// Pages every archived meeting-teacher row for one teacher across all archives, with no
        /// archive or date filter. All rows share the same TeacherID, so MeetingID alone decides
        /// the order.
        /// </summary>
        public static async Task<IEnumerable<TDS_MeetingTeachersArchive>> MeetingTeachers_ListForTeacher(int teacherId , int page, int pageSize, int userId)
        {
            // The check is made on the teacher rather than on an archive, matching the
            // teacher-only filter below.
            await DataAccessSecurity.CheckTeachersArchiveAccess(teacherId, userId);

            List<TDS_MeetingTeachersArchive> result = new List<TDS_MeetingTeachersArchive>();

            using (var db = new TDSContext())
            {
                var query = db.Archive_MeetingTeachers.Where(p => p.TeacherID.Equals(teacherId))
                                             .OrderBy(p => p.MeetingID).ThenBy(p => p.TeacherID)
                                             .Skip(page * pageSize)
                                             .Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_MeetingTeachersArchive(item));
                }
            }

            return result;
        }

        /// <summary>
        /// Counts unavailable entries whose meeting belongs to the archive. It uses the same filter
        /// as MeetingUnavailables_List, and its OrderBy has no effect on the result.
        /// </summary>
        public static async Task<int> MeetingUnavailables_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;

            using (var db = new TDSContext())
            {
                var query = db.Archive_MeetingUnavailables.Where(p => p.Meeting.Archive_TDID.Equals(tdArchiveId))
                                               .OrderBy(p => p.MeetingID).ThenBy(p => p.PeriodID);

                result = query.Count();
            }

            return result;
        }
        /// <summary>
        /// Pages unavailable entries for one archive, ordered by meeting and then by period,
        /// because a meeting can have several unavailable periods.
        /// </summary>
        public static async Task<IEnumerable<TDS_MeetingUnavailablesArchive>> MeetingUnavailables_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<TDS_MeetingUnavailablesArchive> result = new List<TDS_MeetingUnavailablesArchive>();

            using (var db = new TDSContext())
            {
                var query = db.Archive_MeetingUnavailables.Where(p => p.Meeting.Archive_TDID.Equals(tdArchiveId))
                                               .OrderBy(p => p.MeetingID).ThenBy(p => p.PeriodID)
                                               .Skip(page * pageSize)
                                               .Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_MeetingUnavailablesArchive(item));
                }
            }

            return result;
        }
        /// <summary>
        /// Unpaged calendar overload: returns every unavailable entry from all valid archives for
        /// the date, in the same MeetingID then PeriodID order as the paged overload below. The
        /// size of the result depends only on the data.
        /// </summary>
        public static async Task<IEnumerable<TDS_MeetingUnavailablesArchive>> MeetingUnavailables_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_MeetingUnavailablesArchive> result = new List<TDS_MeetingUnavailablesArchive>();

            using (var db = new TDSContext())
            {
                var query = Business.TDArchiveData.GetValidArchives(calendarId, date, db)
                                             .SelectMany(p => p.Archive_Meetings).SelectMany(p => p.Archive_MeetingUnavailables)
                                             .OrderBy(p => p.MeetingID).ThenBy(p => p.PeriodID);

                foreach (var item in query)
                {
                    result.Add(new TDS_MeetingUnavailablesArchive(item));
                }
            }

            return result;
        }
        /// <summary>
        /// Paged calendar overload: applies the same order as the unpaged version before Skip and
        /// Take, so pages taken in sequence add up to that version's full list.
        /// </summary>
        public static async Task<IEnumerable<TDS_MeetingUnavailablesArchive>> MeetingUnavailables_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_MeetingUnavailablesArchive> result = new List<TDS_MeetingUnavailablesArchive>();

            using (var db = new TDSContext())
            {
                var query = Business.TDArchiveData.GetValidArchives(calendarId, date, db)
                                             .SelectMany(p => p.Archive_Meetings).SelectMany(p => p.Archive_MeetingUnavailables)
                                             .OrderBy(p => p.MeetingID).ThenBy(p => p.PeriodID)
                                             .Skip(page * pageSize)
                                             .Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_MeetingUnavailablesArchive(item));
                }
            }

            return result;
        }

        /// <summary>
        /// Counts MRCG class-group links whose MRCG belongs to the archive, filtering through the
        /// MRCG navigation.
        /// </summary>
        public static async Task<int> MRCGClassGroups_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;

            using (var db = new TDSContext())
            {
                var query = db.Archive_MRCGClassGroups.Where(p => p.MRCG.Archive_TDID.Equals(tdArchiveId))
                                               .OrderBy(p => p.MRCGID).ThenBy(p => p.ClassGroupID);

                result = query.Count();
            }

            return result;
        }
        /// <summary>
        /// Pages MRCG class-group links for one archive, ordered by MRCGID and then ClassGroupID to
        /// keep the page order fixed when one MRCG has several class groups.
        /// </summary>
        public static async Task<IEnumerable<TDS_MRCGClassGroupsArchive>> MRCGClassGroups_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<TDS_MRCGClassGroupsArchive> result = new List<TDS_MRCGClassGroupsArchive>();

            using (var db = new TDSContext())
            {
                var query = db.Archive_MRCGClassGroups.Where(p => p.MRCG.Archive_TDID.Equals(tdArchiveId))
                                               .OrderBy(p => p.MRCGID).ThenBy(p => p.ClassGroupID)
                                               .Skip(page * pageSize)
                                               .Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_MRCGClassGroupsArchive(item));
                }
            }

            return result;
        }
        /// <summary>
        /// Flattens valid archives into their MRCGs and then into those MRCGs' class-group links,
        /// and orders the result the same way as MRCGClassGroups_List before paging.
        /// </summary>
        public static async Task<IEnumerable<TDS_MRCGClassGroupsArchive>> MRCGClassGroups_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_MRCGClassGroupsArchive> result = new List<TDS_MRCGClassGroupsArchive>();

            using (var db = new TDSContext())
            {
                var query = Business.TDArchiveData.GetValidArchives(calendarId, date, db)
                                             .SelectMany(p => p.Archive_MRCGs).SelectMany(p => p.Archive_MRCGClassGroups)
                                             .OrderBy(p => p.MRCGID).ThenBy(p => p.ClassGroupID)
                                             .Skip(page * pageSize)
                                             .Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_MRCGClassGroupsArchive(item));
                }
            }

            return result;
        }

        /// <summary>
        /// Counts the archive's MRCGs with the same filter that MRCGs_List applies before paging.
        /// </summary>
        public static async Task<int> MRCGs_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;

            using (var db = new TDSContext())
            {
                var query = db.Archive_MRCGs.Where(p => p.Archive_TDID.Equals(tdArchiveId))
                                               .OrderBy(p => p.ID);

                result = query.Count();
            }

            return result;
        }
        /// <summary>
        /// Returns the MRCG with the given ID, or null when no row matches. Access is checked per
        /// item with CheckHasMRCGAccessAsync rather than per archive.
        /// </summary>
        public static async Task<TDS_MRCGArchive> MRCGs_Single(int itemId, int userId)
        {
            await DataAccessSecurity.CheckHasMRCGAccessAsync(itemId, userId);

            TDS_MRCGArchive result = null;

            using (var db = new TDSContext())
            {
                // Take(1) means the foreach assigns result at most once, so result stays null if
                // the ID is absent. The OrderBy does not matter for a filter on a single ID.
                var query = db.Archive_MRCGs.Where(p => p.ID.Equals(itemId))
                                               .OrderBy(p => p.ID)
                                               .Take(1);

                foreach (var item in query)
                {
                    result = new TDS_MRCGArchive(item);
                }
            }

            return result;
        }
        /// <summary>
        /// Pages MRCGs for one archive, ordered by ID, using the same zero-based paging as the
        /// other _List methods.
        /// </summary>
        public static async Task<IEnumerable<TDS_MRCGArchive>> MRCGs_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<TDS_MRCGArchive> result = new List<TDS_MRCGArchive>();

            using (var db = new TDSContext())
            {
                var query = db.Archive_MRCGs.Where(p => p.Archive_TDID.Equals(tdArchiveId))
                                               .OrderBy(p => p.ID)
                                               .Skip(page * pageSize)
                                               .Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_MRCGArchive(item));
                }
            }

            return result;
        }
        /// <summary>
        /// Unpaged calendar overload: returns every MRCG from all valid archives for the date,
        /// ordered by ID.
        /// </summary>
        public static async Task<IEnumerable<TDS_MRCGArchive>> MRCGs_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_MRCGArchive> result = new List<TDS_MRCGArchive>();

            using (var db = new TDSContext())
            {
                var query = Business.TDArchiveData.GetValidArchives(calendarId, date, db)
                                             .SelectMany(p => p.Archive_MRCGs)
                                             .OrderBy(p => p.ID);

                foreach (var item in query)
                {
                    result.Add(new TDS_MRCGArchive(item));
                }
            }

            return result;
        }
        /// <summary>
        /// Paged form of the overload above, with the same ID order before Skip and Take.
        /// </summary>
        public static async Task<IEnumerable<TDS_MRCGArchive>> MRCGs_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_MRCGArchive> result = new List<TDS_MRCGArchive>();

            using (var db = new TDSContext())
            {
                var query = Business.TDArchiveData.GetValidArchives(calendarId, date, db)
                                             .SelectMany(p => p.Archive_MRCGs)
                                             .OrderBy(p => p.ID)
                                             .Skip(page * pageSize)
                                             .Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_MRCGArchive(item));
                }
            }

            return result;
        }

        /// <summary>
        /// Counts the archive's periods with the same filter as Periods_List.
        /// </summary>
        public static async Task<int> Periods_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;

            using (var db = new TDSContext())
            {
                var query = db.Archive_Periods.Where(p => p.Archive_TDID.Equals(tdArchiveId))
                                               .OrderBy(p => p.ID);

                result = query.Count();
            }

            return result;
        }
        /// <summary>
        /// Returns the period with the given ID, or null when none matches, after the check made by
        /// Check_Access_School_PeriodArchives.
        /// </summary>
        public static async Task<TDS_PeriodsArchive> Periods_Single(int itemId, int userId)
        {
            await DataAccessSecurity.Check_Access_School_PeriodArchives(itemId, userId);

            TDS_PeriodsArchive result = null;

            using (var db = new TDSContext())
            {
                var query = db.Archive_Periods.Where(p => p.ID.Equals(itemId))
                                               .OrderBy(p => p.ID)
                                               .Take(1);

                foreach (var item in query)
                {
                    result = new TDS_PeriodsArchive(item);
                }
            }

            return result;
        }
        /// <summary>
        /// page and pageSize are nullable, and paging is applied only when both have values. If
        /// either is null, every period of the archive is returned. For example, page 1 with a null
        /// pageSize returns the whole list.
        /// </summary>
        public static async Task<IEnumerable<TDS_PeriodsArchive>> Periods_List(int tdArchiveId, int? page, int? pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<TDS_PeriodsArchive> result = new List<TDS_PeriodsArchive>();

            using (var db = new TDSContext())
            {
                var query = db.Archive_Periods.Where(p => p.Archive_TDID.Equals(tdArchiveId));

                // Both branches order by ID, so the output order is the same with or without
                // paging.
                if (page.HasValue && pageSize.HasValue)
                    query = query.OrderBy(d => d.ID)
                                 .Skip(page.Value * pageSize.Value)
                                 .Take(pageSize.Value);

                else
                    query = query.OrderBy(d => d.ID);

                foreach(var item in query)
                {
                    result.Add(new TDS_PeriodsArchive(item));
                }
            }

            return result;
        }
        /// <summary>
        /// Paged calendar overload: flattens the periods of valid archives for the date, then
        /// orders and pages them by period ID.
        /// </summary>
        public static async Task<IEnumerable<TDS_PeriodsArchive>> Periods_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_PeriodsArchive> result = new List<TDS_PeriodsArchive>();

            using (var db = new TDSContext())
            {
                var query = Business.TDArchiveData.GetValidArchives(calendarId, date, db)
                                             .SelectMany(p => p.Archive_Periods)
                                             .OrderBy(p => p.ID)
                                             .Skip(page * pageSize)
                                             .Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_PeriodsArchive(item));
                }
            }

            return result;
        }
        /// <summary>
        /// Groups periods by archive start date for every archive GetValidArchivesAll returns for
        /// the calendar, without any date argument. Each archive's periods are fetched with their
        /// own query inside the loop.
        /// </summary>
        public static async Task<Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>>> Periods_ListForCalendar(int calendarId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> result = new Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>>();

            using (var db = new TDSContext())
            {
                // GetValidArchivesAll is awaited once, and its archives drive one periods query
                // each.
                var allValidArchives = await GetValidArchivesAll(calendarId, db);
                foreach (var archive in allValidArchives)
                {
                    List<TDS_PeriodsArchive> collections = new();
                    // ToArray runs this archive's periods query immediately, while the context is
                    // still open, and returns the periods ordered by ID.
                    foreach (var item in db.Archive_Periods.Where(p => p.Archive_TDID.Equals(archive.ID)).OrderBy(p => p.ID).ToArray())
                    {
                        collections.Add(new TDS_PeriodsArchive(item));
                    }
                    // Dictionary.Add would throw on a repeated key, so this guard keeps only the
                    // first archive for each StartDate. For example, if archives A and B share a
                    // start date and A is enumerated first, the entry holds A's periods and B's
                    // loaded periods are discarded.
                    if (!result.ContainsKey(archive.StartDate))
                    {
                        result.Add(archive.StartDate, collections);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Unpaged overload: returns the archive's periods for a single day, matched on DayID, in
        /// ID order.
        /// </summary>
        public static async Task<IEnumerable<TDS_PeriodsArchive>> Periods_List(int tdArchiveId, int dayId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<TDS_PeriodsArchive> result = new List<TDS_PeriodsArchive>();

            using (var db = new TDSContext())
            {
                // ToList loads the rows before the foreach, so conversion works on an in-memory
                // list rather than an open query.
                var query = db.Archive_Periods.Where(p => p.Archive_TDID.Equals(tdArchiveId) &&
                                                           p.DayID.Equals(dayId)).OrderBy(p => p.ID).ToList();

                foreach (var item in query)
                {
                    result.Add(new TDS_PeriodsArchive(item));
                }
            }

            return result;
        }

        /// <summary>
        /// Counts the archive's roll classes directly by Archive_TDID.
        /// </summary>
        public static async Task<int> RollClasses_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;

            using (var db = new TDSContext())
            {
                var query = db.Archive_RollClasses.Where(p => p.Archive_TDID.Equals(tdArchiveId))
                                               .OrderBy(p => p.ID);

                result = query.Count();
            }

            return result;
        }
    }
}
