/*
 * Imports room availability records from parsed daily dates into one calendar, replacing that
 * calendar's room availability rows that have no activity room. A record is kept only if it has a
 * period code, a mapped reason and a date inside the calendar's range. Each kept record is matched
 * to the timeframes of its date to get an order number. Records are then reduced to one per
 * timeframe, room and date, and handed on for storage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business.DailyOrganiser;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Primary;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.Daily;


namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
    {
        /// <summary>
        /// dataReasons maps an imported reason ID to a local reason ID, and the inner join drops
        /// any record whose reason ID is not a key.
        /// </summary>
        protected async Task ParseRoomAvailabilityAsync(IEnumerable<Model.IOMapping.Daily_Date> importDates,
            Dictionary<Guid, int> dataReasons, int calendarId)
        {
            // Pairs each record with its date and skips dates whose list is null.
            var roomAvailabilities = importDates
                .Where(a => a.RoomAvailables != null)
                .SelectMany(a => a.RoomAvailables, (a, b) => new { a, b });

            var importData = (from a in roomAvailabilities
                              join c in dataReasons on a.b.RoomAvailablityReasonID equals c.Key
                              where !string.IsNullOrEmpty(a.b.PeriodCode) //We can't process room availabilty data at DAY level
                              select new
                              {
                                  CalendarID = calendarId,
                                  a.a.Date,
                                  a.b.PeriodCode,
                                  a.b.RoomCode,
                                  ReasonID = c.Value,
                                  a.b.IsAvailable
                              }).ToArray();

            using var context = new TDSContext(TDSContext.ConnectionType.Primary);
            // FirstAsync throws if no calendar has this ID.
            var calendar = await context.DO_Calendars.Where(a => a.Id == calendarId).FirstAsync();
            // Both date bounds are inclusive.
            importData = importData.Where(a => a.Date >= calendar.StartDate && a.Date <= calendar.EndDate).ToArray();
            var dates = importData.Select(a => a.Date).Distinct().ToList();
            // Matches calendar days to archived timeframes by archive ID and day code, and keeps
            // only timeframes that have a period; comparing .Date ignores time of day.
            var validTimeframes = (await context.DO_CalendarDays
                .Join(
                    context.Archive_Timeframes,
                    a => new { a.Archive_TDID, a.DayCode },
                    b => new { b.Archive_TDID, DayCode = b.Day.Code },
                    (a, b) => new { a, b }
                )
                .Where(a => a.a.CalendarID == calendarId && dates.Contains(a.a.Date.Date)
                                                         && a.b.PeriodId.HasValue)
                .Select(m =>
                    new
                    {
                        Date = m.a.Date.Date,
                        TimeframeOrderNo = m.b.Order,
                        PeriodCode = m.b.Period.Code
                    })
                .ToArrayAsync()).AsEnumerable();

            // Only rows for this calendar with no CalendarActivityRoomID are deleted, so rows
            // linked to an activity room stay.
            var existingRoomAvailabilities = context.DO_RoomAvailabilities;
            var roomAvailabilitiesQuery = context.DO_RoomAvailabilities;

            // Remove existing RAs
            existingRoomAvailabilities.RemoveRange(
                roomAvailabilitiesQuery.Where(
                        p => p.CalendarID == calendarId && !p.CalendarActivityRoomID.HasValue));
            // Important to save changes here due to later join not locating those which are newly added
            await context.SaveChangesAsync();

            // Records whose date and period code match no timeframe are dropped, and a record
            // matching two timeframes yields two items.
            var validData = importData.Join(
                        validTimeframes,
                        a => new {Date = a.Date.Date, PeriodCode = a.PeriodCode},
                        b => new {Date = b.Date.Date, PeriodCode = b.PeriodCode},
                        (a, b) => AddRoomAvailablityDataToTimetableAction(a.CalendarID, a.Date, a.RoomCode,
                            a.ReasonID, a.IsAvailable, b.TimeframeOrderNo))
                .ToArray();

            // If the import holds, say, an available and an unavailable record for one timeframe,
            // room and date, only the first in import order survives.
            var finalData = validData.GroupBy(a => new {a.TimeframeOrderNo, a.RoomCode, a.Date})
                .Select(a => a.First()).ToArray();
            // The deletion is already committed, so a failure here leaves the calendar without its
            // earlier unlinked rows.
            await RoomAvailabilityData.AddRoomAvailabilities(finalData, DataContainer.SchoolID,
                null, null, UserContext);
        }
    }
}
