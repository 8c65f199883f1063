/*
 * Imports teacher absences from parsed daily dates into one calendar, replacing the absences the
 * calendar already holds that are not linked to an activity teacher. Each absence gets its
 * database reason ID from the supplied lookup and is kept only if it falls inside the calendar's
 * date range. It is then matched to a timeframe order number by date, period code, session number
 * and precedes flag. Old rows are deleted and saved before the new rows are added.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using SelteRia.Business.DailyOrganiser;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile where U : DataFileReaderWriter
    {
        public async Task UploadReaderWriteResource(int calendarId, IEnumerable<Daily_Date> importDates, Dictionary<Guid, int> absenceReasonIdLookup)
        {
            // The inner join drops any absence whose reason GUID is missing from the lookup, and
            // absences with an empty period code are dropped too.
            var absencesWithReasons = importDates
                .Where(a => a.TeacherAbsences != null)
                .SelectMany(a => a.TeacherAbsences, (a, b) => new { a, b })
                .Join(absenceReasonIdLookup, a => a.b.TeacherAbsenceReasonID, c => c.Key, (a, c) => new { a, c })
                .Where(a => !string.IsNullOrEmpty(a.a.b.PeriodCode))
                .Select(a => new { a.a.a.Date, a.a.b.TeacherCode, a.a.b.PeriodCode, a.a.b.SessionNo, a.a.b.Precedes, ReasonID = a.c.Value }).ToArray();

            using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                context.Database.SetCommandTimeout(300);
                // FirstAsync throws if no calendar has this ID.
                var calendar = await context.DO_Calendars.Where(a => a.Id == calendarId).FirstAsync();

                // Both ends of the range are inclusive.
                absencesWithReasons = absencesWithReasons.Where(a => a.Date >= calendar.StartDate && a.Date <= calendar.EndDate).ToArray();

                var uncounts = await context.StoredProcedures.DO_UpdateTeacherUncounted(calendarId);

                // A negative result aborts the import before any existing absences are deleted.
                if (uncounts < 0) throw new Exception("There was a problem inserting teacher uncounted data");

                var dates = absencesWithReasons.Select(a => a.Date.Date).Distinct().ToList();

                // Timeframes that are not yard duty get SessionNo 0 and Precedes true, so they
                // match absences that carry those default values.
                var timeframesWithOrder = await context.DO_CalendarDays.Join(context.Archive_Timeframes, a => new { a.Archive_TDID, a.DayCode }, b => new { b.Archive_TDID, DayCode = b.Day.Code }, (a, b) => new { a, b })
                    .Where(a => a.a.CalendarID == calendarId && dates.Contains(a.a.Date.Date))
                    .Select(a => new { a.a.Date.Date, TimeframeOrderNo = a.b.Order, PeriodCode = a.b.Period != null ? a.b.Period.Code : (a.b.YardDutySession != null ? a.b.YardDutySession.Period.Code : string.Empty), SessionNo = a.b.YardDutySession != null ? a.b.YardDutySession.SessionNo : 0, Precedes = a.b.YardDutySession != null ? a.b.YardDutySession.Precedes : true }).ToArrayAsync();

                context.DO_TeacherAbsences.RemoveRange(context.DO_TeacherAbsences.Where(p => p.CalendarID == calendarId && !p.CalendarActivityTeacherID.HasValue));
                await context.SaveChangesAsync();

                // Grouping keeps one row per teacher, date and timeframe. For example, two reasons
                // for the same slot keep only the first one.
                var tas = absencesWithReasons.Join(timeframesWithOrder, a => new { a.Date.Date, a.PeriodCode, a.Precedes, a.SessionNo }, b => new { b.Date.Date, b.PeriodCode, b.Precedes, b.SessionNo },
                        (a, b) => new SelteRia.Model.Daily.TeacherAbsence { CalendarID = calendarId, Date = a.Date.Date, TeacherCode = a.TeacherCode, PeriodCode = a.PeriodCode, TimeframeOrderNo = b.TimeframeOrderNo, TeacherAbsenceReasonID = a.ReasonID })
                    .GroupBy(a => new { a.TimeframeOrderNo, a.TeacherCode, a.Date })
                    .Select(a => a.First()).ToArray();

                await TeacherAbsenceData.AddTeacherAbsences(tas, DataContainer.SchoolID, null, null, UserContext, false);
            }
        }
    }
}
