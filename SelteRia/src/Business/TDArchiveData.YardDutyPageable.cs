using AutoMapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Model.TDArchive;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        #region Get Queries

        /// <summary>
        /// Returns the yard duty unavailables for a calendar on a specific day in a pageable format.
        /// </summary>
        /// <param name="page">The zero-based page number</param>
        /// <param name="pageSize">The page size</param>
        public async Task <IEnumerable<TDS_YardDutyAreaUnavailablesArchive>> YardDutyUnavailabilitiesGetPageable(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // The access check is awaited before any context is created, so no archive query
            // starts until it has completed.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_YardDutyAreaUnavailablesArchive> unavailablesList = new List<TDS_YardDutyAreaUnavailablesArchive>();

            // Each row is copied into the list inside the using block because the query only runs
            // as the foreach enumerates it, and that needs the context still open.
            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Ordering by teacher and area before Skip/Take keeps paging deterministic; without it the
                // database may return rows in any order, so pages could overlap or miss rows. With
                // page 2 and pageSize 25, rows 51 to 75 are returned.
                foreach (var yardDutyUnavailable in context.Archive_YardDutyAreaUnavailables
                    .Join(GetValidArchives(calendarId, date, context), u => u.YardDutyArea.Archive_TDID, a => a.ID, (u, a) => new { u, a })
                    .OrderBy(a => a.u.TeacherID).ThenBy(a => a.u.YardDutyAreaID)
                    .Select(a => a.u)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                {
                    unavailablesList.Add(new TDS_YardDutyAreaUnavailablesArchive(yardDutyUnavailable));
                }
            }

            // A page past the last row gives an empty list, not null.
            return unavailablesList;
        }

        /// <summary>
        /// Returns all the yard duty areas for a calendar on a specific day.
        /// </summary>
        public async Task<IEnumerable<TDS_YardDutyAreasArchive>> YardDutyAreasGetAll(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            TDS_YardDutyAreasArchive[] yardDutyAreasList = new TDS_YardDutyAreasArchive[] { };

            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The model constructor sits in the final Select, the only place EF Core will run
                // it on the client after the SQL join.
                yardDutyAreasList = await context.Archive_YardDutyAreas
                    .Join(GetValidArchives(calendarId, date, context), y => y.Archive_TDID, a => a.ID, (y, a) => new { y, a })
                    .OrderBy(ya => ya.y.ID)
                    .Select(ya => new TDS_YardDutyAreasArchive(ya.y))
                    .ToArrayAsync();
            }

            return yardDutyAreasList;
        }

        /// <summary>
        /// Returns the yard duty sessions for a calendar on a specific day in a pageable format.
        /// </summary>
        /// <param name="page">The zero-based page number</param>
        /// <param name="pageSize">The page size</param>
        public async Task<IEnumerable<TDS_YardDutySessionsArchive>> YardDutySessionsGetPageable(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_YardDutySessionsArchive> yardDutyList = new List<TDS_YardDutySessionsArchive>();

            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Ordered by ID before Skip/Take for the same stable paging.
                foreach (var yardDuty in context.Archive_YardDutySessions
                    .Join(GetValidArchives(calendarId, date, context), y => y.Archive_TDID, a => a.ID, (y, a) => new { y, a })
                    .OrderBy(ya => ya.y.ID)
                    .Select(ya => ya.y)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                {
                    yardDutyList.Add(new TDS_YardDutySessionsArchive(yardDuty));
                }
            }

            return yardDutyList;
        }

        /// <summary>
        /// Returns the yard duty sessions for a calendar on a specific day for one day.
        /// </summary>
        public async Task<IEnumerable<TDS_YardDutySessionsArchive>> YardDutySessionsGetPageable(int calendarId, DateTime date, int dayId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_YardDutySessionsArchive> yardDutyList = new List<TDS_YardDutySessionsArchive>();

            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var archiveQuery = GetValidArchives(calendarId, date, context);

                // The DayID filter applies before the join, and there is no Skip/Take, so every
                // session for that day in a matching archive is returned; a dayId with no sessions
                // gives an empty list.
                foreach (var yardDuty in context.Archive_YardDutySessions
                    .Where(y => y.Period.DayID == dayId)
                    .Join(archiveQuery, y => y.Archive_TDID, a => a.ID, (y, a) => new { y, a })
                    .OrderBy(ya => ya.y.ID)
                    .Select(ya => ya.y))
                {
                    yardDutyList.Add(new TDS_YardDutySessionsArchive(yardDuty));
                }
            }

            return yardDutyList;
        }

        /// <summary>
        /// Returns the year levels for a calendar on a specific day in a pageable format.
        /// </summary>
        /// <param name="page">The zero-based page number</param>
        /// <param name="pageSize">The page size</param>
        public async Task<IEnumerable<TDS_YearLevelArchive>> YearLevelsGetPageable(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_YearLevelArchive> yearLevelList = new List<TDS_YearLevelArchive>();

            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The inner join keeps only rows whose Archive_TDID matches an archive that
                // GetValidArchives returns for this calendar and date.
                foreach (var yearLevel in context.Archive_YearLevels
                    .Join(GetValidArchives(calendarId, date, context), y => y.Archive_TDID, a => a.ID, (y, a) => new { y, a })
                    .OrderBy(ya => ya.y.ID)
                    .Select(ya => ya.y)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                {
                    yearLevelList.Add(new TDS_YearLevelArchive(yearLevel));
                }
            }

            return yearLevelList;
        }

        #endregion
    }
}
