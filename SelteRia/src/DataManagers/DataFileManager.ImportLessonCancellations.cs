/*
 * Imports lesson cancellations from daily date records into the daily organiser tables for one
 * calendar. The cancellations are flattened, their cancel reason GUIDs are mapped to database ids,
 * and only dates that are days of the calendar are kept. Each period code is then resolved to a
 * timeframe order number from the archived timeframes. Existing cancellations with no calendar
 * activity timeframe are deleted and saved before the new set is handed to
 * LessonCancellationData.AddLessonCancellations.
 */
using System;
using System.Linq;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Business.DailyOrganiser;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers
{    
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {        
        public async Task ImportLessonCancellations(IEnumerable<Daily_Date> importDates, IDictionary<Guid, int> cancelReasonIdLookup, int calendarId)
        {
            // The inner join drops any cancellation whose CancelReasonID is not a key in the
            // lookup. Entries with a null or empty PeriodCode are also dropped, because the period
            // code is what later finds the timeframe.
            var cancelationsData =
                importDates.Where(a => a.LessonCancellations != null)
                .SelectMany(a => a.LessonCancellations, (a, b) => new { Date = a, LessonCancellation = b })
                .Join(cancelReasonIdLookup, a => a.LessonCancellation.CancelReasonID, c => c.Key, (a, c) => new { a, c })
                .Where(a => !string.IsNullOrEmpty(a.a.LessonCancellation.PeriodCode))
                .Select(a => new { CalendarID = calendarId, Date = a.a.Date.Date, PeriodCode = a.a.LessonCancellation.PeriodCode, GroupRowID = a.a.LessonCancellation.GroupRowID, TimeframeOrderNo = a.a.LessonCancellation.TimeframeOrderNo, CancelReasonID = a.c.Value })
                .ToArray();

            using (var _primaryContext = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // FirstAsync throws if no calendar has this id.
                var calendar = await _primaryContext.DO_Calendars.Where(a => a.Id == calendarId).FirstAsync();

                // Only date parts are compared, so a time component on either side does not stop a
                // match.
                cancelationsData = cancelationsData
                        .Where(a => calendar.DO_CalendarDays.Any(b => b.Date.Date == a.Date.Date))
                        .ToArray();

                // This distinct list feeds the Contains filter below, which limits the timeframe
                // rows fetched to the imported dates.
                var dates = cancelationsData
                    .Select(a => a.Date)
                    .Distinct()
                    .ToList();

                // Calendar days are matched to archived timeframes by Archive_TDID and day code.
                // Timeframes without a period are excluded, since they cannot match a period code.
                var timeFrameData = await _primaryContext.DO_CalendarDays
                    .Join(_primaryContext.Archive_Timeframes, a => new { a.Archive_TDID, a.DayCode }, b => new { b.Archive_TDID, DayCode = b.Day.Code }, (a, b) => new { a, b })
                    .Where(a => a.a.CalendarID == calendarId && dates.Contains(a.a.Date.Date) && a.b.PeriodId != null)
                    .Select(a => new { Date = a.a.Date.Date, TimeframeOrderNo = a.b.Order, PeriodCode = a.b.Period.Code })
                    .ToArrayAsync();

                // Archived lesson cancellations are added to the daily
                // organiser table, so ensure they are removed before
                // trying to create more
                _primaryContext.DO_LessonCancellations.RemoveRange(_primaryContext.DO_LessonCancellations.Where(p => p.CalendarID == calendarId && p.CalendarActivityTimeframeID == null));
                // This commits the deletion before the new rows are added through the same
                // context.
                await _primaryContext.SaveChangesAsync();

                // Rows are matched on date and period code, then one row is kept per order number,
                // group and date. For example, if group G has two cancellations on one date and
                // period with reasons 4 and 7, only the row with reason 4 is kept.
                var lessonCancellations =
                    cancelationsData.Join(timeFrameData, a => new { Date = a.Date.Date, PeriodCode = a.PeriodCode }, b => new { Date = b.Date.Date, PeriodCode = b.PeriodCode }, (a, b) => new Model.Daily.LessonCancellation
                        {
                            CalendarID = calendarId,
                            TimeframeOrderNo = b.TimeframeOrderNo,
                            GroupRowID = a.GroupRowID,
                            Date = a.Date,
                            CancelReasonID = a.CancelReasonID
                        })
                        .GroupBy(a => new { a.TimeframeOrderNo, a.GroupRowID, a.Date })
                        .Select(a => a.First())
                        .ToArray();

                // The open context is passed on, so the add runs against the same context that did
                // the delete.
                await LessonCancellationData.AddLessonCancellations(calendarId, _primaryContext, lessonCancellations, DataContainer.SchoolID, UserContext, calculateDatesToRecalculate: true);
            }
        }
    }
}
