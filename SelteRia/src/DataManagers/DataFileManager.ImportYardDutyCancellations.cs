/*
 * Replaces a calendar's yard duty cancellations with those found in imported daily dates.
 * Cancellations are flattened, kept only if their reason is known, their duty code is non-empty
 * and their date falls in the calendar's range, then matched against timeframes with a yard duty
 * session on those dates. The calendar's existing rows are deleted and saved before the matched,
 * de-duplicated set is passed on for insertion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.Writers;
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : FileIO.ReaderWriters.DataFileReaderWriter
    {
		private async Task ImportYardDutyCancellations(IEnumerable<Daily_Date> importDates, IDictionary<Guid, int> cancelReasonIdLookup, int calendarId)
		{
			// The inner join with the reason lookup drops cancellations whose reason GUID has no
			// mapped id.
			var recordData = (from a in importDates.Where(a => a.YardDutyCancellations != null)
							  from b in a.YardDutyCancellations
							  join c in cancelReasonIdLookup on b.CancelReasonID equals c.Key
							  where !string.IsNullOrEmpty(b.YardDutyCode)
							  select new
							  {
								  TimeframeOrderNo = b.TimeframeOrderNo,
								  Date = a.Date,
								  TeacherCode = a.TeacherCode,
								  YardDutyCode = b.YardDutyCode,								  
								  CancelReasonId = c.Value
							  }).ToArray();

			using var dbcontext = new TDSContext(TDSContext.ConnectionType.Primary);

			// FirstAsync throws if no calendar has this id.
			var calendar = await dbcontext.DO_Calendars.Where(a => a.Id == calendarId).FirstAsync();

			recordData = (from a in recordData
						 where a.Date >= calendar.StartDate.Date && a.Date <= calendar.EndDate.Date
						 select a).ToArray();

			var dates = recordData.Select(a => a.Date).Distinct().ToList();

			var YardDutySessions = await (from a in dbcontext.DO_CalendarDays
										   join b in dbcontext.Archive_Timeframes on new { Archive_TDID = a.Archive_TDID, DayCode = a.DayCode } equals new { Archive_TDID = b.Archive_TDID, DayCode = b.Day.Code }
											where a.CalendarID == calendarId && dates.Contains(a.Date.Date) && b.YardDutySessionId != null
											select new { Date = a.Date.Date, TimeframeOrderNo = b.Order, YardDutyCode = b.YardDutySession.Name }).ToArrayAsync();
			
			// Every existing cancellation for the calendar is removed, so the import replaces
			// rather than merges.
			dbcontext.DO_YardDutyCancellations.RemoveRange(dbcontext.DO_YardDutyCancellations.Where(p => p.CalendarID == calendarId));
			await dbcontext.SaveChangesAsync();

			var order = 1;

			// DayOrder is numbered before grouping keeps the first row per timeframe, teacher and
			// date, so kept rows can skip numbers: if rows 2 and 3 share a key, the result is 1,
			// 2, 4.
			var joinDates = (from a in recordData
							join b in YardDutySessions on new { a.Date.Date, a.YardDutyCode } equals new { b.Date.Date, b.YardDutyCode }
							select new Model.Daily.YardDutyCancellation()
							{
								Date = a.Date.Date,
								TimeframeOrderNo = a.TimeframeOrderNo,
								TeacherCode = a.TeacherCode,
								YardDutyCode = a.YardDutyCode,								
								CancelReasonId = a.CancelReasonId,
								DayOrder = order++
							}
							).GroupBy(a => new { a.TimeframeOrderNo, a.TeacherCode, a.Date }).Select(a => a.First()).ToArray();

			await YardDutyCancellationData.AddYardDutyCancellations(calendarId, dbcontext, joinDates, DataContainer.SchoolID, UserContext);
		}
    }
}
