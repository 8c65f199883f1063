/*
 * Builds a text report of the lesson cancellations for one calendar and date. It writes a title
 * line and a quoted header row, then one quoted, comma-separated row per cancellation, each with a
 * running number. The day code for the date is fetched asynchronously and limits the query to that
 * day's timeframes. Each row's columns come from the joined timeframe period, roll class, class,
 * teacher, room and reason.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using SelteRia.Data;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business {
    public partial class GeneralAccess {
        private static async Task<string> GetAllLessonCancellations(int calendarId, DateTime date, int requestorId)
        {
            DateTime baseDate = new DateTime(date.Year, date.Month, date.Day);
            DateTime now = new DateTime(DatesAndTimes.Now.Year, DatesAndTimes.Now.Month, DatesAndTimes.Now.Day, 0, 0, 0);
            // The day code is awaited before the query runs, because the timeframe join filters on
            // it and only those timeframes can match a cancellation's order number.
            string dayCode = await TDArchiveData.GetDayCode(calendarId, date, requestorId);
            // The running number starts at 1 and follows the order the query yields, so the third
            // row written is numbered "3".
            int order = 1;

            StringBuilder result = new StringBuilder();
            result.Append($"$Lesson Cancellations?");
            result.Append("\n");
            result.Append($"\"No\",\"Period\",\"Roll Class\",\"Class\",\"Teacher\",\"Room\",\"Reason\"");
            result.Append("\n");
            // Inner joins drop a cancellation missing its timeframe of the day, reason, course,
            // class, class group or roll class. Room and teacher are left joins: a null ID becomes
            // 0, and unless some row has ID 0 the match is null. There is no ordering, so rows
            // come in whatever order the query yields.
            foreach (var item in (from p in TeacherData.LessonCancellations
                                  join q in Timeframes.Where(t => t.Day.Code == dayCode) on p.TimeframeOrderNo equals q.Order
                                  join t in ReasonData.CancelReasons on p.CancellationReasonID equals t.ID
                                  join x in BaseData.Courses on p.GroupRowID equals x.GroupRowID
                                  join w in BaseData.Classes on x.ClassID equals w.ID
                                  join y in BaseData.ClassGroups on x.ClassGroupID equals y.ID
                                  join s in BaseData.RollClasses on y.RollClassID equals s.ID
                                  join u in BaseData.Rooms on x.RoomID ?? 0 equals u.ID into gu
                                  from u in gu.DefaultIfEmpty()
                                  join v in TeacherList on x.TeacherID ?? 0 equals v.ArchiveTeacherID into gv
                                  from v in gv.DefaultIfEmpty()
                                  select new
                                  {
                                      TimeFrame = q,
                                      RollClass = s,
                                      Class = w,
                                      Teacher = v,
                                      Room = u,
                                      Reason = t
                                  }))
            {
                // A missing teacher or room becomes an empty string before quoting, so every row
                // keeps all seven columns in the header's order.
                result.Append($"{AddDoubleQuote($"{order}")},{AddDoubleQuote(item.TimeFrame.Period.Code)},{AddDoubleQuote(item.RollClass.Code)},{AddDoubleQuote(item.Class.Code)},{AddDoubleQuote(item.Teacher?.Code ?? string.Empty)},{AddDoubleQuote(item.Room?.Code ?? string.Empty)},{AddDoubleQuote(item.Reason.Code)}");
                result.Append("\n");
                order += 1;
            }
            // With no matching cancellations the result holds just the title and header lines,
            // each ending in a newline.
            return result.ToString();
        }
    }
}
