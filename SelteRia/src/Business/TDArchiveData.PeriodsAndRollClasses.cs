/*
 * Returns archived period and roll-class rows for a calendar on a date, and each method awaits the
 * user's calendar access check before opening a context. Rows are joined to the archives that
 * GetValidArchives yields for that calendar and date, matching each row's Archive_TDID to an
 * archive ID, then ordered by row ID so that pages stay stable.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Page is zero-based: page 2 with pageSize 50 skips 100 rows and returns rows 101 to 150
        /// in row ID order.
        /// </summary>
        public static async Task<IEnumerable<TDS_PeriodsArchive>> GetPeriodsArchives(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // No data is read until this check has completed.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_PeriodsArchive> a = new List<TDS_PeriodsArchive>();

            using TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

            // The query is enumerated synchronously, and each row is wrapped after it is read.
            foreach (Archive_Period b in context.Archive_Periods.Join(GetValidArchives(calendarId, date, context, false), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q }).OrderBy(pq => pq.p.ID).Select(pq => pq.p).Skip(page * pageSize).Take(pageSize))
                a.Add(new TDS_PeriodsArchive(b));

            return a;
        }

        public static async Task<IEnumerable<TDS_RollClassesArchive>> GetRollClassArchives(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            TDS_RollClassesArchive[] results = new TDS_RollClassesArchive[0];

            using TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

            // Unlike the periods query, the wrapping happens inside the projection and the page is
            // read asynchronously.
            results = await context.Archive_RollClasses.Join(GetValidArchives(calendarId, date, context, false), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q }).OrderBy(pq => pq.p.ID)
                .Select(pq => new TDS_RollClassesArchive(pq.p))
                .Skip(page * pageSize).Take(pageSize).ToArrayAsync();

            return results;
        }

        /// <summary>
        /// Uses the same join and ordering as the paged overload but has no Skip or Take, so every
        /// matching row is returned.
        /// </summary>
        public static async Task<IEnumerable<TDS_RollClassesArchive>> GetRollClassArchives(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_RollClassesArchive> a = new List<TDS_RollClassesArchive>();

            using TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

            foreach (Archive_RollClass b in context.Archive_RollClasses.Join(GetValidArchives(calendarId, date, context, false), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q }).OrderBy(pq => pq.p.ID).Select(pq => pq.p))
                a.Add(new TDS_RollClassesArchive(b));

            return a;
        }

    }
}
