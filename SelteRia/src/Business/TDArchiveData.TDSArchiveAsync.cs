/*
 * Reads archived records for year levels, yard duty areas, yard duty area unavailables and yard
 * duty sessions, and copies each row into a plain archive model for the caller. Each method opens
 * its own TDSContext from DBClass.GetDBContextAsync, filters one archive table and orders it by
 * name. Most methods also apply optional 1-based paging before reading the rows. All rows are read
 * into a list or array inside the using block, so the context can be disposed before the method
 * returns and callers never hold a live query. The methods share no state and need no call order.
 */
using HtmlAgilityPack;
using Microsoft.EntityFrameworkCore;
using Org.BouncyCastle.Bcpg.OpenPgp;
using System.Collections;
using System.Linq.Expressions;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Returns year-level archive rows for one calendar whose ExpirationDate is on or before
        /// date, with each expiration date exposed as DateArchive.
        /// </summary>
        public async Task<IEnumerable<TDS_YearLevelArchive>> GetTDS_YearLevel_ArchiveAsync(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            List<TDS_YearLevelArchive> list = new();
            using (TDSContext pContext = await DBClass.GetDBContextAsync())
            {
                var archiveFullQuery = pContext.Archive_YearLevel
                    .Where(x => x.CalendarId == calendarId && x.ExpirationDate <= date);
                // Paging is 1-based. For example, page 3 with pageSize 10 skips 20 rows and takes
                // 10, giving rows 21 to 30. Ordering comes before Skip and Take so pages are cut
                // from a defined sequence. A page or pageSize of zero or less returns every
                // matching row.
                if (page > 0 && pageSize > 0) archiveFullQuery = archiveFullQuery.OrderBy(i => i.FriendlyName).Skip((page - 1) * pageSize).Take(pageSize);
                else archiveFullQuery = archiveFullQuery.OrderBy(i => i.FriendlyName);

                // Enumerating the query runs it against the database, and each entity is copied
                // into a new model while the context is still open.
                foreach (var archiveFull in archiveFullQuery)
                {
                    TDS_YearLevelArchive archive = new()
                    {
                        YearLevelId = archiveFull.YearLevelId,
                        CalendarId = archiveFull.CalendarId,
                        FriendlyName = archiveFull.FriendlyName,
                        DateArchive = archiveFull.ExpirationDate,
                    };

                    list.Add(archive);
                }
            }

            // The list is returned after the context is disposed, which is possible because every
            // row was already copied. It is empty when nothing matches.
            return list;
        }

        public async Task<IEnumerable<TDS_YardDutyAreaUnavailablesArchive>> GetTDS_YardDutyAreaUnavailables_ArchiveAsync(int tdArchiveId, int page, int pageSize, int userId)
        {
            List<TDS_YardDutyAreaUnavailablesArchive> list = new();
            using (TDSContext pContext = await DBClass.GetDBContextAsync())
            {
                // Selects by archive id alone, with no calendar or date filter. This method does
                // not copy ExpirationDate into DateArchive, unlike the by-date variant below.
                var archiveFullQuery = pContext.Archive_YardDutyAreaUnavailable
                    .Where(x => x.TDArchiveId == tdArchiveId);
                if (page > 0 && pageSize > 0) archiveFullQuery = archiveFullQuery.OrderBy(i => i.YardDutyAreaUnavailableName).Skip((page - 1) * pageSize).Take(pageSize);
                else archiveFullQuery = archiveFullQuery.OrderBy(i => i.YardDutyAreaUnavailableName);

                foreach (var archiveFull in archiveFullQuery)
                {
                    TDS_YardDutyAreaUnavailablesArchive archive = new()
                    {
                        YardDutyAreaUnavailableId = archiveFull.YardDutyAreaUnavailableId,
                        CalendarId = archiveFull.CalendarId,
                        YardDutyAreaUnavailableName = archiveFull.YardDutyAreaUnavailableName,
                        Description = archiveFull.Description,
                    };

                    list.Add(archive);
                }
            }

            return list;
        }

        public async Task<IEnumerable<TDS_YardDutyAreaUnavailablesArchive>> GetTDS_YardDutyAreaUnavailables_Archive_ByDateAsync(int calendarId, DateTime date, int userId)
        {
            List<TDS_YardDutyAreaUnavailablesArchive> list = new();
            using (TDSContext pContext = await DBClass.GetDBContextAsync())
            {
                // Returns every unavailable row for the calendar that expired on or before date,
                // with no paging, and sets DateArchive from ExpirationDate.
                var archiveFullQuery = pContext.Archive_YardDutyAreaUnavailable
                    .Where(x => x.CalendarId == calendarId && x.ExpirationDate <= date)
                    .OrderBy(i => i.YardDutyAreaUnavailableName);

                foreach (var archiveFull in archiveFullQuery)
                {
                    TDS_YardDutyAreaUnavailablesArchive archive = new()
                    {
                        YardDutyAreaUnavailableId = archiveFull.YardDutyAreaUnavailableId,
                        CalendarId = archiveFull.CalendarId,
                        YardDutyAreaUnavailableName = archiveFull.YardDutyAreaUnavailableName,
                        Description = archiveFull.Description,
                        DateArchive = archiveFull.ExpirationDate,
                    };

                    list.Add(archive);
                }
            }

            return list;
        }

        public async Task<IEnumerable<TDS_YardDutyAreasArchive>> GetTDS_YardDutyAreas_ArchiveAsync(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            TDS_YardDutyAreasArchive[] archives;
            using (TDSContext pContext = await DBClass.GetDBContextAsync())
            {
                // Uses the same calendar, date and paging rules as the year-level query, ordered
                // by area name.
                var archiveFullQuery = pContext.Archive_YardDutyArea
                    .Where(x => x.CalendarId == calendarId && x.ExpirationDate <= date);
                if (page > 0 && pageSize > 0) archiveFullQuery = archiveFullQuery.OrderBy(i => i.YardDutyAreaName).Skip((page - 1) * pageSize).Take(pageSize);
                else archiveFullQuery = archiveFullQuery.OrderBy(i => i.YardDutyAreaName);

                // Because the Select is part of the query, EF Core builds the models from a
                // projection of only the four mapped columns. ToArrayAsync then reads the results
                // asynchronously before the context is disposed.
                archives = await archiveFullQuery
                    .Select(archiveFull => new TDS_YardDutyAreasArchive
                    {
                        YardDutyAreaId = archiveFull.YardDutyAreaId,
                        CalendarId = archiveFull.CalendarId,
                        YardDutyAreaName = archiveFull.YardDutyAreaName,
                        DateArchive = archiveFull.ExpirationDate,
                    })
                    .ToArrayAsync();
            }

            return archives;
        }

        public async Task<IEnumerable<TDS_YardDutySessionsArchive>> GetTDS_YardDutySessions_ArchiveAsync(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            List<TDS_YardDutySessionsArchive> list = new();
            using (TDSContext pContext = await DBClass.GetDBContextAsync())
            {
                // Uses the same filter and 1-based paging rules as the year-level query, ordered
                // by session name. For example, page 1 with pageSize 5 takes the first five
                // sessions.
                var archiveFullQuery = pContext.Archive_YardDutySession
                    .Where(x => x.CalendarId == calendarId && x.ExpirationDate <= date);
                if (page > 0 && pageSize > 0) archiveFullQuery = archiveFullQuery.OrderBy(i => i.YardDutySessionName).Skip((page - 1) * pageSize).Take(pageSize);
                else archiveFullQuery = archiveFullQuery.OrderBy(i => i.YardDutySessionName);

                foreach (var archiveFull in archiveFullQuery)
                {
                    TDS_YardDutySessionsArchive archive = new()
                    {
                        YardDutySessionId = archiveFull.YardDutySessionId,
                        CalendarId = archiveFull.CalendarId,
                        YardDutySessionName = archiveFull.YardDutySessionName,
                        DateArchive = archiveFull.ExpirationDate,
                    };

                    list.Add(archive);
                }
            }

            return list;
        }
    }
}
