/*
 * Synchronises a calendar's stored activity timeframes with imported period and yard-duty rows.
 * Each import row is matched to an activity day of the calendar by its day key, and its timeframe
 * order number is used as given or translated from its codes. The resulting key/order pairs are
 * compared with the stored timeframes; missing pairs are added, stored pairs absent from the
 * import are removed, and all changes are saved together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx.Synchronous;
using SelteRia.Business;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.FileIO;
using SelteRia.Model.IOMapping;
using ZenvaFen;
using SelteRia.Model;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {
        #region Protected Methods

        /// <summary>
        /// Both import sets must refer to activity days of the given calendar; rows whose day key
        /// matches no activity day are dropped by the join below.
        /// </summary>
        protected async Task ProcessImportActivityTimeframe(IEnumerable<CalendarActivityTimeframePeriod> importPData, IEnumerable<CalendarActivityTimeframeYardDuty> importYDData, int calendarId)
        {
            using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
            {
                // The value is in seconds, so a single command may run for up to thirty minutes.
                db.Database.SetCommandTimeout(1800);
                DO_CalendarActivityDay[] activityLookup = (from p in db.DO_CalendarActivityDays where p.CalendarActivity.CalendarID == calendarId select p).ToArray();
                // ToDictionary throws if two activity days share the same key.
                Dictionary<Guid?, Int32> activityIdLookup = (from p in activityLookup select p).ToDictionary(a => a.CalendarActivityDayKey, b => b.Id);

                List<DO_CalendarActivityTimeframe> existing = (from p in db.DO_CalendarActivityTimeframes where p.CalendarActivityDay.CalendarActivity.CalendarID == calendarId select p).ToList();

                // These calendar days supply the day code for each activity date; First below
                // throws if an activity date has no calendar day.
                var c = await TimetableDayData.GetCalendarDays(calendarId, UserContext);
                var dateData = c;

                // The translation call blocks for each row that has no order number. Union
                // compares the anonymous rows by value, so an identical day key and order number
                // pair imported twice is kept once.
                var rawData = (from a in importPData join b in activityLookup on a.CalendarActivityDayID equals b.CalendarActivityDayKey select new { CalendActivityDayKey = a.CalendarActivityDayID, TimeframeOrderNo = a.TimeframeOrderNo ?? (TDArchiveData.Timeframes_TranslateDayPeriodCodes(calendarId, b.Date, dateData.First(z => z.Date.Date == b.Date.Date).DayCode, a.PeriodCode, 0, false).WaitAndUnwrapException()) }).Union
                    (from a in importYDData join b in activityLookup on a.CalendarActivityDayID equals b.CalendarActivityDayKey select new { CalendActivityDayKey = a.CalendarActivityDayID, TimeframeOrderNo = a.TimeframeOrderNo ?? (TDArchiveData.Timeframes_TranslateDayPeriodCodes(calendarId, b.Date, dateData.First(z => z.Date.Date == b.Date.Date).DayCode, a.YardDutySessionCode, a.SessionNo, true).WaitAndUnwrapException()) })
                .ToArray();

                // A left join on day key and order number: for example, an import of (K, 4) with
                // no stored (K, 4) yields Existing null and is added.
                var diffQuery = from p in rawData
                                join q in existing
                                    on new { x = (Guid?)p.CalendActivityDayKey, y = p.TimeframeOrderNo } equals new { x = q.CalendarActivityDay.CalendarActivityDayKey, y = q.TimeframeOrderNo } into j
                                from q2 in j.DefaultIfEmpty()
                                select new { Import = p, Existing = q2 } into q
                                select q;

                // loop thru query for new records
                foreach (var p in diffQuery.Where(p => p.Existing == null && activityIdLookup.ContainsKey(p.Import.CalendActivityDayKey)))
                {
                    // The new row's creation and edit fields both get the current user and time.
                    db.DO_CalendarActivityTimeframes.Add(new DO_CalendarActivityTimeframe { CalendarActivityDayID = activityIdLookup[p.Import.CalendActivityDayKey], TimeframeOrderNo = p.Import.TimeframeOrderNo, CreatedBy = UserContext, CreatedOn = DatesAndTimes.Now, EditedBy = UserContext, EditedOn = DatesAndTimes.Now });
                }

                // loop thru query for deleted records
                foreach (var item in from p in existing
                                     join q in rawData
                                         on new { x = p.CalendarActivityDay.CalendarActivityDayKey, y = p.TimeframeOrderNo } equals new { x = (Guid?)q.CalendActivityDayKey, y = q.TimeframeOrderNo } into q2
                                     from q in q2.DefaultIfEmpty()
                                     where q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(p)
                                     select p)
                {
                    // Removes stored timeframes whose key and order pair no longer appears in the
                    // import, for example a stored (K, 5) when only (K, 3) and (K, 4) were
                    // imported.
                    db.DO_CalendarActivityTimeframes.Remove(item);
                }

                // The adds and removals are staged on the same context, so this one call writes
                // them all.
                await db.SaveChangesAsync();
            }
        }

        #endregion Protected Methods
    }
}
