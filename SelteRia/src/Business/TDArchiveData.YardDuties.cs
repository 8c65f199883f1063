/*
 * Reads archived yard duties, yard duty areas, yard duty sessions and year levels, and never
 * changes them. Each public method first awaits a DataAccessSecurity check for the calling user.
 * It then opens its own TDSContext on the primary connection and runs one LINQ query, filtered by
 * archive id, teacher id, item id, or an archive looked up from a calendar. Each row found is
 * wrapped in its TDS_*Archive model. Paged methods order by ID and then skip page * pageSize rows,
 * so page is zero-based. The calendar methods pass their context to GetValidArchive or
 * GetValidArchivesAll, so the archive lookup and the detail query share one connection.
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


        #region YardDuties


        #region Public Methods

        /// <summary>
        /// Returns one page of yard duties for one archive. With page 2 and pageSize 10, the query
        /// skips 20 rows and returns the rows ranked 21 to 30 by ID. Ordering by ID before Skip
        /// keeps the page contents the same across calls for unchanged data. An archive with no
        /// rows, or a page past the end, gives an empty list.
        /// </summary>
        public static async Task<IEnumerable<TDS_YardDutiesArchive>> YardDuties_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            // The access check finishes before any context is created, so no query runs for a
            // caller until the check has completed.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            List<TDS_YardDutiesArchive> list = new List<TDS_YardDutiesArchive>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The query runs when the foreach starts. Each entity is wrapped inside the using
                // block, because the context is disposed when the block ends.
                foreach (Archive_YardDuty item in
                    db.Archive_YardDuties
                    .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(p => p.ID)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                {
                    list.Add(new TDS_YardDutiesArchive(item));
                }

            }
            return list;
        }

        /// <summary>
        /// Returns every yard duty for the teacher, with no paging. A row is kept only if an
        /// archive row with its archive id is found, so duties whose archive has been removed are
        /// dropped. The check costs one extra query per duty.
        /// </summary>
        public static async Task<IEnumerable<TDS_YardDutiesArchive>> YardDuties_ListForTeacher(int teacherId, int userId)
        {
            await DataAccessSecurity.CheckTeacherAccess(teacherId, userId).ConfigureAwait(false);
            List<TDS_YardDutiesArchive> list = new List<TDS_YardDutiesArchive>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (Archive_YardDuty item in db.Archive_YardDuties.Where(p => p.TeacherID == teacherId).OrderBy(p => p.ID))
                {
                    TDS_YardDutiesArchive yardDuties = new TDS_YardDutiesArchive(item);
                    // The lookup uses TDArchiveID from the model built just above. FirstOrDefault
                    // returns null when no archive matches, and the row is then skipped.
                    Archive_TD? archiveTD = db.Archive_TDs.Where(p => p.ID.Equals(yardDuties.TDArchiveID)).FirstOrDefault();
                    if (archiveTD != null)
                    {
                        list.Add(yardDuties);
                    }
                }

            }
            return list;
        }

        /// <summary>
        /// Finds the archive for the calendar and date through GetValidArchive, then pages its yard
        /// duties. If no archive is returned, the method returns an empty list.
        /// </summary>
        public static async Task<IEnumerable<TDS_YardDutiesArchive>> YardDuties_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId).ConfigureAwait(false);
            List<TDS_YardDutiesArchive> list = new List<TDS_YardDutiesArchive>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The same context is passed in, so the archive lookup and the paged query below
                // use one connection.
                Archive_TD? archiveTD = await GetValidArchive(calendarId, date, db).ConfigureAwait(false);
                if (archiveTD != null)
                {
                    foreach (Archive_YardDuty item in
                        db.Archive_YardDuties
                        .Where(p => p.Archive_TDID.Equals(archiveTD.ID))
                        .OrderBy(p => p.ID)
                        .Skip(page * pageSize)
                        .Take(pageSize))
                    {
                        list.Add(new TDS_YardDutiesArchive(item));
                    }
                }


            }
            return list;
        }
        /// <summary>
        /// Paged form of the teacher list. Paging is applied before rows without an archive are
        /// filtered out. So a page can hold fewer than pageSize items even when later pages have
        /// data: with pageSize 10 and 3 such rows in the window, 7 items come back.
        /// </summary>
        public static async Task<IEnumerable<TDS_YardDutiesArchive>> YardDuties_ListForTeacher(int teacherId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTeacherAccess(teacherId, userId).ConfigureAwait(false);
            List<TDS_YardDutiesArchive> list = new List<TDS_YardDutiesArchive>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (Archive_YardDuty item in
                    db.Archive_YardDuties
                    .Where(p => p.TeacherID == teacherId)
                    .OrderBy(p => p.ID)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                {
                    TDS_YardDutiesArchive yardDuties = new TDS_YardDutiesArchive(item);
                    // Runs a separate query for each duty on the current page, in the same context
                    // that is still enumerating the outer query.
                    Archive_TD? archiveTD = db.Archive_TDs.Where(p =>
                        p.ID.Equals(yardDuties.TDArchiveID)).FirstOrDefault();
                    if (archiveTD != null)
                    {
                        list.Add(yardDuties);
                    }
                }

            }
            return list;
        }

        #endregion



        #endregion YardDuties



        #region YardDutyAreas


        #region Public Methods

        /// <summary>
        /// Counts the area rows of one archive, returning 0 when it has none. The OrderBy does not
        /// change the count.
        /// </summary>
        public static async Task<int> YardDutyAreas_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            int item = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                item =
                    db.Archive_YardDutyAreas
                    .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(p => p.ID)
                    .Count();
            }
            return item;
        }

        /// <summary>
        /// Access is checked against the area's own id, not an archive id.
        /// </summary>
        public static async Task<TDS_YardDutyAreasArchive?> YardDutyAreas_Single(int itemId, int userId)
        {
            await DataAccessSecurity.CheckYardDutyAreasArchiveAccess(itemId, userId);
            TDS_YardDutyAreasArchive? item = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Take(1) means the loop body runs at most once, so the method returns null when
                // no area has this id.
                foreach (Archive_YardDutyArea archive in
                    db.Archive_YardDutyAreas
                    .Where(p => p.ID.Equals(itemId))
                    .OrderBy(p => p.ID)
                    .Take(1))
                {
                    item = new TDS_YardDutyAreasArchive(archive);
                }
            }
            return item;
        }

        /// <summary>
        /// Zero-based paging by ID, as for yard duties: page 0 with pageSize 25 returns the first
        /// 25 areas.
        /// </summary>
        public static async Task<IEnumerable<TDS_YardDutyAreasArchive>> YardDutyAreas_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            List<TDS_YardDutyAreasArchive> list = new List<TDS_YardDutyAreasArchive>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (Archive_YardDutyArea item in
                    db.Archive_YardDutyAreas
                    .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(p => p.ID)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                {
                    list.Add(new TDS_YardDutyAreasArchive(item));
                }
            }
            return list;
        }

        /// <summary>
        /// Returns an empty list when GetValidArchive finds no archive for the calendar and date.
        /// </summary>
        public static async Task<IEnumerable<TDS_YardDutyAreasArchive>> YardDutyAreas_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId).ConfigureAwait(false);
            List<TDS_YardDutyAreasArchive> list = new List<TDS_YardDutyAreasArchive>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                Archive_TD? archiveTD = await GetValidArchive(calendarId, date, db).ConfigureAwait(false);
                if (archiveTD != null)
                {
                    foreach (Archive_YardDutyArea item in
                        db.Archive_YardDutyAreas
                        .Where(p => p.Archive_TDID.Equals(archiveTD.ID))
                        .OrderBy(p => p.ID)
                        .Skip(page * pageSize)
                        .Take(pageSize))
                    {
                        list.Add(new TDS_YardDutyAreasArchive(item));
                    }
                }


            }
            return list;
        }
        /// <summary>
        /// Builds a map from each archive's StartDate to all of that archive's areas, with no
        /// paging. It covers every archive that GetValidArchivesAll returns for the calendar, and
        /// runs one area query per archive.
        /// </summary>
        public static async Task<Dictionary<DateTime, IEnumerable<TDS_YardDutyAreasArchive>>> YardDutyAreas_ListForCalendar(int calendarId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            Dictionary<DateTime, IEnumerable<TDS_YardDutyAreasArchive>> result = new Dictionary<DateTime, IEnumerable<TDS_YardDutyAreasArchive>>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                IEnumerable<Archive_TD> allValidArchives = await GetValidArchivesAll(calendarId, db);
                foreach (Archive_TD archive in allValidArchives)
                {
                    List<TDS_YardDutyAreasArchive> archiveYardDutyAreas = new List<TDS_YardDutyAreasArchive>();
                    // ToArray loads all areas for this archive before wrapping them. An archive
                    // with no areas still gets an entry, holding an empty list.
                    foreach (Archive_YardDutyArea item in
                    db.Archive_YardDutyAreas
                    .Where(p => p.Archive_TDID.Equals(archive.ID))
                    .OrderBy(p => p.ID)
                    .ToArray())
                    {
                        archiveYardDutyAreas.Add(new TDS_YardDutyAreasArchive(item));
                    }
                    // If two archives share a StartDate, the first one enumerated keeps the key.
                    // The areas of later archives with that date are queried but left out of the
                    // result.
                    if (!result.ContainsKey(archive.StartDate))
                    {
                        result.Add(archive.StartDate, archiveYardDutyAreas);
                    }

                }

            }
            return result;
        }
        #endregion

        #endregion YardDutyAreas


        #region YardDutySessions


        #region Public Methods

        /// <summary>
        /// Counts the session rows of one archive, returning 0 when it has none. The OrderBy has no
        /// effect on the result.
        /// </summary>
        public static async Task<int> YardDutySessions_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            int item = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                item =
                    db.Archive_YardDutySessions
                    .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(p => p.ID)
                    .Count();
            }
            return item;
        }

        /// <summary>
        /// Access is checked against the session id. The method returns null when no session has
        /// that id.
        /// </summary>
        public static async Task<TDS_YardDutySessionsArchive?> YardDutySessions_Single(int itemId, int userId)
        {
            await DataAccessSecurity.CheckYardDutySessionsArchiveAccess(itemId, userId);
            TDS_YardDutySessionsArchive? item = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // At most one row is read, so item is assigned at most once.
                foreach (Archive_YardDutySession archive in
                    db.Archive_YardDutySessions
                    .Where(p => p.ID.Equals(itemId))
                    .OrderBy(p => p.ID)
                    .Take(1))
                {
                    item = new TDS_YardDutySessionsArchive(archive);
                }
            }
            return item;
        }

        /// <summary>
        /// Zero-based page of sessions ordered by ID. A page past the end returns an empty list.
        /// </summary>
        public static async Task<IEnumerable<TDS_YardDutySessionsArchive>> YardDutySessions_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            List<TDS_YardDutySessionsArchive> list = new List<TDS_YardDutySessionsArchive>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (Archive_YardDutySession item in
                    db.Archive_YardDutySessions
                    .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(p => p.ID)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                {
                    list.Add(new TDS_YardDutySessionsArchive(item));
                }
            }
            return list;
        }

        /// <summary>
        /// Returns an empty list when GetValidArchive finds no archive for the calendar and date.
        /// </summary>
        public static async Task<IEnumerable<TDS_YardDutySessionsArchive>> YardDutySessions_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId).ConfigureAwait(false);
            List<TDS_YardDutySessionsArchive> list = new List<TDS_YardDutySessionsArchive>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                Archive_TD? archiveTD = await GetValidArchive(calendarId, date, db).ConfigureAwait(false);
                if (archiveTD != null)
                {
                    foreach (Archive_YardDutySession item in
                        db.Archive_YardDutySessions
                        .Where(p => p.Archive_TDID.Equals(archiveTD.ID))
                        .OrderBy(p => p.ID)
                        .Skip(page * pageSize)
                        .Take(pageSize))
                    {
                        list.Add(new TDS_YardDutySessionsArchive(item));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Maps each archive's StartDate to all its sessions, running one session query per archive
        /// that GetValidArchivesAll returns.
        /// </summary>
        public static async Task<Dictionary<DateTime, IEnumerable<TDS_YardDutySessionsArchive>>> YardDutySessions_ListForCalendar(int calendarId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            Dictionary<DateTime, IEnumerable<TDS_YardDutySessionsArchive>> result = new Dictionary<DateTime, IEnumerable<TDS_YardDutySessionsArchive>>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                IEnumerable<Archive_TD> allValidArchives = await GetValidArchivesAll(calendarId, db);
                foreach (Archive_TD archive in allValidArchives)
                {
                    List<TDS_YardDutySessionsArchive> archiveYardDutySessions = new List<TDS_YardDutySessionsArchive>();
                    foreach (Archive_YardDutySession item in
                    db.Archive_YardDutySessions
                    .Where(p => p.Archive_TDID.Equals(archive.ID))
                    .OrderBy(p => p.ID)
                    .ToArray())
                    {
                        archiveYardDutySessions.Add(new TDS_YardDutySessionsArchive(item));
                    }
                    // The first archive with a given StartDate wins, and later archives with the
                    // same date are skipped.
                    if (!result.ContainsKey(archive.StartDate))
                    {
                        result.Add(archive.StartDate, archiveYardDutySessions);
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Returns all sessions of the calendar's archive for the given date that fall on one day.
        /// The day is matched through each session's Period, so sessions whose Period has a
        /// different DayID are excluded. The result is not paged, and it is empty when no archive
        /// is found.
        /// </summary>
        public static async Task<IEnumerable<TDS_YardDutySessionsArchive>> YardDutySessions_ListForDay(int calendarId, DateTime date, int dayId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId).ConfigureAwait(false);
            List<TDS_YardDutySessionsArchive> list = new List<TDS_YardDutySessionsArchive>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                Archive_TD? archiveTD = await GetValidArchive(calendarId, date, db).ConfigureAwait(false);
                if (archiveTD != null)
                {
                    // Sorting by StartTime and then ID gives a fixed order when start times are
                    // equal. For example, two sessions at the same time with IDs 5 and 3 are
                    // returned as 3, then 5.
                    foreach (Archive_YardDutySession item in
                        db.Archive_YardDutySessions
                        .Where(p => p.Archive_TDID.Equals(archiveTD.ID)
                        && p.Period.DayID.Equals(dayId))
                        .OrderBy(p => p.StartTime)
                        .ThenBy(p => p.ID))
                    {
                        list.Add(new TDS_YardDutySessionsArchive(item));
                    }
                }
            }
            return list;
        }

        #endregion

        #endregion YardDutySessions

        #region YearLevels


        #region Public Methods

        /// <summary>
        /// Counts the year-level rows of one archive, returning 0 when it has none. The OrderBy
        /// does not change the count.
        /// </summary>
        public static async Task<int> YearLevels_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            int item = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                item =
                    db.Archive_YearLevels
                    .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(p => p.ID)
                    .Count();
            }
            return item;
        }

        /// <summary>
        /// Access is checked against the year level's id.
        /// </summary>
        public static async Task<TDS_YearLevelArchive?> YearLevels_Single(int itemId, int userId)
        {
            await DataAccessSecurity.CheckYearLevelsArchiveAccess(itemId, userId);
            TDS_YearLevelArchive? item = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // At most one row is read, so the method returns null when no year level has this
                // id.
                foreach (Archive_YearLevel archive in
                    db.Archive_YearLevels
                    .Where(p => p.ID.Equals(itemId))
                    .OrderBy(p => p.ID)
                    .Take(1))
                {
                    item = new TDS_YearLevelArchive(archive);
                }
            }
            return item;
        }

        #endregion

        #endregion YearLevels

    }
}
