/*
 * Builds a text report of teacher absences for one calendar date: a title line, a quoted header
 * row, then one quoted row for each teacher with any absence reason. Reasons come from direct
 * teacher absences and from calendar activities that list the teacher. The absent periods are
 * merged from both sources and formatted by ProcessTimeframesCollection against the timeframes of
 * that date's day code.
 */
using static ZenvaFen.DatesAndTimes;
using System.IO.Compression;
using ZenvaFen;
using Newtonsoft;
using HtmlAgilityPack;
using SelteRia.DBData.Primary;
using System.Data.Common;
using SelteRia.Model.TDArchive;
using OfficeOpenXml;
using SelteRia.Model.Daily;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Reflection.PortableExecutable;
using System.Text;
using System.Data.OleDb;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        private static async Task<string> GetTeacherAbsentsForDate(int calendarId, DateTime date, int requestorId)
        {
            var baseDate = new DateTime(date.Year, date.Month, date.Day);
            var now = Now;
            var nowDateOnly = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);

            // The day code selects which Timeframes make up the day's schedule when the periods
            // are formatted below.
            var dayCode = await TDArchiveData.GetDayCode(calendarId, date, requestorId);
   

            StringBuilder result = new StringBuilder();
            result.Append("$Teacher Absences?");
            result.Append("\n");
            result.Append("\"No\",\"Teacher Code\",\"Period/Yard Duty\"");
            result.Append("\n");

            using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Rows follow teacher Order, and teachers with no reason are skipped, so the "No"
                // column can have gaps, e.g. 1, 2, 5.
                foreach (var item in TeacherList.OrderBy(p => p.Order))
                {
                    List<TeacherAbsenceReason> absences = new List<TeacherAbsenceReason>();
                    // Finds reasons from direct absences by joining them to AbsenceReasons;
                    // duplicates are harmless because only Any() is checked below.
                    absences.AddRange(TeacherData.TeacherAbsences.Join(ReasonData.AbsenceReasons, p => p.TeacherAbsenceReasonID, q => q.ID, (p, q) => new { p, q }).Where(a => a.p.TeacherCode.Equals(item.Code)).Select(a => a.q));
                    absences.AddRange(CalActivities.CalendarActivities.Join(CalActivities.CalendarActivityDays, p => p.ID, q => q.CalendarActivityID, (p, q) => new { p, q }).Join(CalActivities.CalendarActivityTeachers, a => a.q.ID, r => r.CalendarActivityDayID, (a, r) => new { a, r }).Join(ReasonData.AbsenceReasons, a => a.a.p.TeacherAbsenceReasonID, s => s.ID, (a, s) => new { a, s }).Where(a => a.a.r.TeacherCode.Equals(item.Code)).Select(a => a.s));
                  
                    // This is true when the teacher appears on any calendar activity day whose
                    // activity has a reason, and it is passed on to shape how the periods are
                    // formatted.
                    bool hasActivities = CalActivities.CalendarActivities.Join(CalActivities.CalendarActivityDays, p => p.ID, q => q.CalendarActivityID, (p, q) => new { p, q }).Join(CalActivities.CalendarActivityTeachers, a => a.q.ID, r => r.CalendarActivityDayID, (a, r) => new { a, r }).Join(ReasonData.AbsenceReasons, a => a.a.p.TeacherAbsenceReasonID, s => s.ID, (a, s) => new { a, s }).Where(a => a.a.r.TeacherCode.Equals(item.Code)).Select(a => a.s).Any();

                    if (absences.Any())
                    {
                        int no = item.Order;
                        string teacherCode = item.Code;
                        // Joins timeframes from direct absences and from activity days by order
                        // number, removes repeats, and keeps only the text part (Item1) of the
                        // returned tuple.
                        string collection = ProcessTimeframesCollection(TeacherData.TeacherAbsences.Join(Timeframes, p => p.TimeframeOrderNo, q => q.Order, (p, q) => new { p, q }).Where(a => a.p.TeacherCode.Equals(item.Code)).OrderBy(a => a.q.Order).Select(a => a.q).Union(CalActivities.CalendarActivities.Join(CalActivities.CalendarActivityDays, p => p.ID, q => q.CalendarActivityID, (p, q) => new { p, q }).Join(CalActivities.CalendarActivityTeachers, a => a.q.ID, r => r.CalendarActivityDayID, (a, r) => new { a, r }).Join(CalActivities.CalendarActivityTimeframes, a => a.a.q.ID, s => s.CalendarActivityDayID, (a, s) => new { a, s }).Join(Timeframes, a => a.s.TimeframeOrderNo, t => t.Order, (a, t) => new { a, t }).Where(a => a.a.a.r.TeacherCode.Equals(item.Code)).OrderBy(a => a.t.Order).Select(a => a.t)).Distinct().ToList(), Timeframes.Where(p => p.Day.Code.Equals(dayCode)).ToList(), hasActivities).Item1;
                        // Each field goes through AddDoubleQuote to match the quoted header
                        // columns.
                        result.Append($"{AddDoubleQuote(no.ToString())},{AddDoubleQuote(teacherCode)},{AddDoubleQuote(collection)}");
                        result.Append("\n");
                    }
                }
               
            }
            return result.ToString();
        }
    }
}
