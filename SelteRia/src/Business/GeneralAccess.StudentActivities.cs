/*
 * Builds a text report of the student-calendar activities for one calendar: a title line, a
 * seven-column quoted header, then one comma-separated row per matched activity and activity day.
 * The query first pairs each activity with the student-calendar days whose Reference equals its
 * Id, then left-joins per-day groups of timeframes and rooms (matched on the day's Id), teachers
 * and students (matched on the day's Reference, so they come from the activity), roll classes
 * (matched on the activity Id), and reason lookups. The pieces come from shared static collections
 * of the partial class, and each row is formatted through ProcessTimeframesCollection and
 * AddDoubleQuote.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using SelteRia.Business.DailyOrganiser;
using SelteRia.Model;
using SelteRia.Model.Daily;

namespace SelteRia.Business;

public partial class GeneralAccess
{
    private static async Task<string> GetStudentActivities(int calendarId, DateTime date, int requestorId)
    {
        // Drops the time of day, so 14 March 10:45 becomes 14 March 00:00.
        DateTime baseDate = new (date.Year, date.Month, date.Day);
        // The calendar is loaded for this requestor because the timetable-days lookup further down
        // needs the calendar object, not just its id.
        var calendar = await DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);

        // Limits days to this calendar and to the student calendar type; the grouping subqueries
        // reuse this filtered set, so every group they produce stays inside this calendar as well.
        var activityDays = CalActivities.CalendarActivityDays.Where(x => x.CalendarType == (int)CalendarType.StudentCalendar).Where(x => x.CalendarId == calendarId);

        // Activities are not filtered by calendar here; the inner join on day Reference in the
        // query is what drops activities that have no day in this calendar.
        var activities = CalActivities.CalendarActivities.Where(x => x.Generic == (int)ActivityType.Activity);

        var result = new StringBuilder();

        // The title line and header go out before any data, so when there are no matching
        // activities the result still holds exactly these two lines.
        result.Append("$Student Calendar Activities?");
        result.Append("\n");
        result.Append("\"No\",\"Student Activity\",\"Periods\",\"Teachers\",\"Rooms\",\"Roll Classes\",\"No Students\"");
        result.Append("\n");

        // With no generic activities at all, the whole query and row loop are skipped and only the
        // two header lines are returned.
        if (activities.Any())
        {
            var dayDetails = await TDArchiveData.GetTimetableDaysOfWeek(calendar, requestorId);

            // This query is deferred and only runs when the foreach below enumerates it. Each
            // activity is paired with the day whose Reference is its Id, and each detail group is then
            // left-joined onto that pair.
            var details = from a in activities
                          join b in activityDays on (int?)a.Id equals (int?)b.Reference

                          //periods
                          join dpg in (from d in activityDays
                                       join c in CalActivities.CalendarActivityTimeframes on d.Id equals c.CalendarActivityDayId
                                       join t in Timeframes on c.TimeframeArchiveId equals t.Id
                                       group t by d
                                       into tt
                                       select new { ActivityDayId = tt.Key.Id, Timeframes = tt }) on b.Id equals dpg.ActivityDayId into dpGroup
                          from dp in dpGroup.DefaultIfEmpty()

                          //teachers
                          join tsg in (from d in activityDays
                                       join c in CalActivities.CalendarActivityTeachers on d.Reference equals c.Reference
                                       join t in TeacherList on c.TeacherCode equals t.Code
                                       group t by d
                                       into tt
                                       select new { ActivityDayId = tt.Key.Id, Teachers = tt }) on b.Id equals tsg.ActivityDayId into tsGroup
                          from ts in tsGroup.DefaultIfEmpty()

                          //students
                          join ssg in (from d in activityDays
                                       join c in CalActivities.CalendarActivityStudents on (int?)d.Reference equals (int?)c.Reference
                                       join s in StudentsList on c.StudentCode equals s.Code
                                       group s by d
                                       into st
                                       select new { ActivityDayId = st.Key.Id, Students = st }) on b.Id equals ssg.ActivityDayId into ssGroup
                          from ss in ssGroup.DefaultIfEmpty()

                          //roll classes
                          join rcg in (from c in activities
                                       join r in CalActivities.CalendarActivityRollClasses on c.Id equals r.ActivityId
                                       join d in BaseData.RollClasses on r.RollClassCode equals d.Code
                                       group d by c
                                       into rcs
                                       select new { ActivityId = rcs.Key.Id, RollClasses = rcs }) on a.Id equals rcg.ActivityId into rcGroup
                          from rc in rcGroup.DefaultIfEmpty()

                          //rooms
                          join rrg in (from d in activityDays
                                       join r in CalActivities.CalendarActivityRooms on d.Id equals r.CalendarActivityDayId
                                       join m in BaseData.Rooms on r.RoomCode equals m.Code
                                       group m by d
                                       into rms
                                       select new { ActivityDayId = rms.Key.Id, Rooms = rms }) on b.Id equals rrg.ActivityDayId into rrGroup
                          from rr in rrGroup.DefaultIfEmpty()

                          //absence
                          join tr in ReasonData.AbsenceReasons on (from aa in CalActivities.CalendarActivityTeachers
                                                                   where aa.ActivityDayId == b.Id
                                                                   select (int?)aa.TeacherAbsenceReasonId).FirstOrDefault() equals (int?)tr.Id into taGroup
                          from ta in taGroup.DefaultIfEmpty()
                          join cr in ReasonData.CancelReasons on (int?)a.CancellationReasonId equals (int?)cr.Id into caGroup
                          from ca in caGroup.DefaultIfEmpty()
                          join ar in ReasonData.AvailabilityReasons on (from aa in (from z in CalActivities.CalendarActivityRooms
                                                                                    where z.CalendarActivityDayId == b.Id
                                                                                    select z).ToList()
                                                                        select aa.RoomAvailabilityReason?.Id).FirstOrDefault() equals (int?)ar.Id into raGroup
                          from ra in raGroup.DefaultIfEmpty()
                          select new {
                              // A left join with no match yields a null group, and each such group
                              // is turned into an empty array, an empty list or a zero count, so
                              // the row loop needs no null checks; a day with no rooms gives an
                              // empty Rooms array and an empty Rooms column.
                              Activity = a,
                              ActivityDay = b,
                              Timeframes = dp == null ? [] : dp.Timeframes.ToArray(),
                              Teachers = ts == null ? [] : ts.Teachers.ToList(),
                              StudentCount = ss == null ? 0 : ss.Students.Count(),
                              RollClasses = rc == null ? [] : rc.RollClasses.ToArray(),
                              Rooms = rr == null ? [] : rr.Rooms.ToArray(),
                              AbsenceReason = ta,
                              CancellationReason = ca,
                              AvailabilityReason = ra,
                              StudentGroups = ss?.Students,
                          };

            // Enumerating here is what runs the deferred query, producing one row for each
            // activity and day pair.
            foreach (var item in details)
            {
                // The No column holds the day's Order value, not a running row counter.
                string no = item.ActivityDay.Order.ToString();
                var name = item.Activity.Name;
                // Takes this row's timeframes and every timeframe that has an Order, and keeps
                // only the string in Item1 of the returned pair.
                var periods = ProcessTimeframesCollection([.. item.Timeframes], [.. Timeframes.Where(x => x.Order.HasValue)], true).Item1;

                string teachers = string.Empty;

                foreach (var teacher in item.Teachers)
                {
                    // Codes are collected with a trailing space and tidied after the loop.
                    teachers += teacher.Code + " ";
                }

                // Trimming removes the trailing space before the remaining spaces become
                // separators, so codes T1 and T2 give "T1 T2 " then "T1;T2"; no teachers gives an
                // empty string.
                teachers = teachers.Trim().Replace(" ", ";");

                string rooms = string.Empty;

                foreach (var room in item.Rooms)
                {
                    rooms += room.Code + " ";
                }

                // Rooms use the same space-then-semicolon joining as teachers.
                rooms = rooms.Trim().Replace(" ", ";");

                string rollClasses = string.Empty;

                foreach (var rollClass in item.RollClasses)
                {
                    rollClasses += rollClass.Code + " ";
                }

                // Roll classes use the same joining rule; they are grouped per activity, so every
                // day of one activity lists the same classes.
                rollClasses = rollClasses.Trim().Replace(" ", ";");

                // Counts the student rows joined for the activity, or 0 when the left join found
                // none.
                string noOfStudents = item.StudentCount.ToString();

                // Each field is passed through AddDoubleQuote, and the field order matches the
                // seven header columns written above.
                result.Append(AddDoubleQuote(no) + "," + AddDoubleQuote(name) + "," + AddDoubleQuote(periods) + "," + AddDoubleQuote(teachers) + "," + AddDoubleQuote(rooms) + "," + AddDoubleQuote(rollClasses) + "," + AddDoubleQuote(noOfStudents));

                // Every row, the last one included, ends with a newline.
                result.Append("\n");
            }
        }

        // The report is returned as a single string, with each line ending in "\n".
        return result.ToString();
    }
}
