/*
 * Builds a comma-separated text report of room changes. It writes a title line and a column
 * header, then one quoted row per timetabled class whose room has a replacement, ordered by
 * timeframe order. A LINQ query joins room availabilities and their replacements to rooms,
 * timeframes, timetable entries, classes, teachers, courses and roll classes, and the loop formats
 * each match through AddDoubleQuote.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelteRia.Business.DailyOrganiser;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        private static async Task<string> GetRoomChangesDetails(int calendarId, DateTime date, int requestorId)
        {
            // Keeps only the year, month and day of date, dropping the time of day.
            DateTime basedate = new DateTime(date.Year, date.Month, date.Day);

            //get the calendar here
            var calendar = await DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);

            //initialise the stringbuilder output
            var output = new StringBuilder();
            output.Append("$Room Changes?");
            output.Append("\n");
            output.Append("\"Period\",\"Roll Class\",\"Class\",\"Teacher\",\"Timetabled Room\",\"Assigned Room\"");
            output.Append("\n");

            // Inner joins drop any replacement that lacks a matching room, timeframe, timetable
            // entry, class, course or class group, and a class with several courses yields one row
            // per course. In the timetable key, a null PeriodId and a null timetable RoomID both
            // become 0. Teacher and roll class are left joins, so either may be null.
            var roomReplacementNeededClasses =
                from p in RoomData.RoomAvailabilities
                join q in RoomData.RoomReplacements on p.ID equals q.RoomAvailabilityID
                join r in BaseData.Rooms on p.RoomCode equals r.Code
                join s in BaseData.Rooms on q.ReplacementRoomCode equals s.Code
                join t in Timeframes on p.TimeframeOrderNo equals t.Order
                join v in BaseData.Timetables
                    on new { PeriodID = t.PeriodId.GetValueOrDefault(), RoomID = r.ID }
                    equals new { v.PeriodID, RoomID = (v.RoomID == null) ? 0 : (int)v.RoomID }
                join w in BaseData.Classes on v.ClassID equals w.ID
                join x in TeacherList on v.TeacherID equals x.ArchiveTeacherID into x2
                from x in x2.DefaultIfEmpty()
                join a in BaseData.Courses on w.ID equals a.ClassID
                join b in BaseData.ClassGroups on a.ClassGroupID equals b.ID
                join c in BaseData.RollClasses on b.RollClassID equals c.ID into c2
                from c in c2.DefaultIfEmpty()
                orderby t.Order
                select new
                {
                    TimeTabledRoom = r,
                    AssignedRoom = s,
                    Periods = t,
                    Classes = w,
                    Teachers = x,
                    RollClasses = c
                };

            foreach (var roomChanges in roomReplacementNeededClasses)
            {
                // A missing teacher or roll class is written as an empty quoted field, and each
                // row ends with "\n" like the header lines.
                output.Append(AddDoubleQuote(roomChanges.Periods.Period.Code) + "," + AddDoubleQuote(roomChanges.RollClasses?.Code ?? string.Empty) + "," + AddDoubleQuote(roomChanges.Classes.Code) + "," + AddDoubleQuote(roomChanges.Teachers?.Code ?? string.Empty) + "," + AddDoubleQuote(roomChanges.TimeTabledRoom.Code) + "," + AddDoubleQuote(roomChanges.AssignedRoom.Code));
                output.Append("\n");
            }
            return output.ToString();
        }
    }
}
