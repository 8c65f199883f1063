using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.TDArchive;
using SelteRia.Model.Daily;

namespace SelteRia.Business
{
    public partial class SystemIO
    {

        /// <summary>
        /// Archive v7.8.6 - Student per period
        /// </summary>
        private static IEnumerable GetV8NStudAct(DateTime date, IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, CalendarActivityBundle calActData)
        {
            // Join the activities with their days, then with the activity students and the activity timeframes.
            // Join with TDArchive.TimeframeArchive on the timeframe order.
            // Join with TDArchive.TDS_PeriodsArchive to get the Period.
            // Keep the activities of type 1 on the given date, ordered by the Period order.
            // Group the Periods by activity and student, then select the first and last Period Name.
            var v8NStudActResult = from a in
                                       (from a in
                                            (from a in
                                                 (from a in
                                                      (from a in calActData.CalendarActivities
                                                       join b in calActData.CalendarActivityDays on a.ID equals b.CalendarActivityID
                                                       select new { a, b }) // Created a, then b
                                                  join c in calActData.CalendarActivityStudents on a.b.ID equals c.CalendarActivityDayID
                                                  select new { a, c }) // a is the previous anonymous type, c is activity student now
                                             join d in calActData.CalendarActivityTimeframes on a.a.b.ID equals d.CalendarActivityDayID
                                             select new { a, d }) // a is the previous anonymous type, d is the timeframes now
                                        join e in timeframes on a.d.TimeframeOrderNo equals e.Order
                                        select new { a, e }) // a is the previous anonymous type, e is the archived timeframe now
                                   join f in baseData.Periods on a.e.PeriodId equals f.ID
                                   where a.a.a.a.b.Date.Date == date && a.a.a.a.a.ActivityType == 1
                                   orderby f.Order
                                   group f by new { Activity = a.a.a.a.a, Student = a.a.a.c } into g // Grouping by activity and student
                                   select new
                                   {
                                       // Each row is one activity and student on the given date.
                                       // PeriodStart and PeriodEnd come from the first and last
                                       // period in the group, which follow Period.Order because
                                       // the ordering is applied before grouping. If a student's
                                       // day has only one timeframe, both names are the same.
                                       g.Key.Activity.Name,
                                       g.Key.Activity.Code,
                                       g.Key.Student.StudentCode,
                                       PeriodStart = g.First().Name, // Get the first of the occurrence
                                       PeriodEnd = g.Last().Name // Get the last of the occurrence
                                   };

            // The query is deferred, so it runs when the caller enumerates it. Each enumeration
            // re-reads the source collections, and the date filter is applied then.
            return v8NStudActResult;
        }

        

        /// <summary>
        /// Archive v7.8.6 - Student changes per period
        /// </summary>
        private static IEnumerable GetV8NStudCh(
            DateTime date,
            string dateFormat,
            IEnumerable<TimeframeArchive> timeframes,
            BaseArchiveData baseData,
            BaseStudentDOData studentData,
            IEnumerable<TDS_StudentsArchive> studentList,
            IEnumerable<TimetableData> timetables)
        {
            // Join studentData.StudentAttendanceChanges with Students on StudentCode
            // Join with timetables TWICE : once with old info, and new info.
            // Join with timeframes by Order
            // Join with Periods to get the Period order
            // Final output to use is as below.
            var v8NStudChResult = from a in
                                      (from a in
                                           (from a in
                                                (from studAC in studentData.StudentAttendanceChanges
                                                 join students in studentList on studAC.StudentCode equals students.Code
                                                 select new { a = studAC, b = students })
                                            join timetable in timetables on new { a.a.TimeframeOrderNo, GroupRowID = a.a.NormalGroupRowID } equals new { timetable.TimeframeOrderNo, timetable.GroupRowID }
                                            select new { a, timetable })
                                       join periods in timetables on new { a.a.a.TimeframeOrderNo, GroupRowID = a.a.a.NewGroupRowID } equals new { periods.TimeframeOrderNo, periods.GroupRowID }
                                       select new { a, periods })
                                  join timeframe in timeframes on a.a.a.a.TimeframeOrderNo equals timeframe.Order
                                  join c in baseData.Periods on timeframe.PeriodId equals c.ID
                                  select new
                                  {
                                      // A change row appears only when both the normal group and
                                      // the new group have a timetable entry for that timeframe
                                      // order. It also needs the timeframe and its period to be
                                      // found, because these are all inner joins. A change with no
                                      // matching new timetable row is dropped, not reported with
                                      // blanks.
                                      studName = a.a.a.b.FamilyName + " " + a.a.a.b.FirstName,//key there
                                      date = date.Date.ToString(dateFormat),
                                      order = c.Order,//key there
                                      oldRC = a.a.timetable.RollClass.Code,//key there
                                      oldC = a.a.timetable.ClassCode,//key there
                                      newRC = a.periods.RollClass.Code,//key there
                                      newC = a.periods.ClassCode,//key there
                                      newR = a.periods.RoomCode,//key there
                                      newT = a.periods.Teacher?.Code ?? "",
                                      studCode = a.a.a.a.StudentCode//key there
                                  };

            // No orderby is applied, so row order follows the join order of the sources. newT
            // falls back to an empty string when the new timetable has no teacher. RollClass
            // itself is not null-checked.
            return v8NStudChResult;
        }

       
    }
}
