/*
 * Builds, for one date, a numbered list of students attached to student-type calendar activities,
 * one row per distinct activity, timeframe and student combination. Activities are joined through
 * their days and timeframes to student entries, then matched to the supplied student list by code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static IEnumerable GetTodayStudentActivitiesStudents(DateTime date, IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, CalendarActivityBundle calActData, BaseTeacherDOData teacherData, BaseRoomDOData roomDOFData, IEnumerable<TeacherDetail> teacherList, IEnumerable<EmergencyTeacher> emTeachList, IEnumerable<TDS_StudentsArchive> studentList)
        {
            int row = 1;
            // student activities
            var data1 = from a in calActData.CalendarActivities
                        join b in calActData.CalendarActivityDays on a.ID equals b.CalendarActivityID
                        join d in calActData.CalendarActivityTimeframes on b.ID equals d.CalendarActivityDayID
                        join g in calActData.CalendarActivityStudents.Where(x => x.CalendarActivityTeacherRoomLinkID == null) on b.ID equals g.CalendarActivityDayID
                        join h in studentList on g.StudentCode equals h.Code
                        where a.ActivityType == (int)Base.Utils.CalendarActvityType.StudentActivity && b.Date.Date == date.Date
                        orderby a.Order
                        select new
                        {
                            Activity_Code = a.Code,
                            Activity_Guid = AddCurlyBraces(a.CalendarActivityData.CalendarActivityKey ?? Guid.Empty),
                            Period_ForwardSlash_Yard_Duty_Session_Guid = AddCurlyBraces(d.Key ?? Guid.Empty),
                            Student_Code = g.StudentCode,
                            Student_Guid = AddCurlyBraces(h.StudentsData.StudentKey ?? Guid.Empty),
                        };
            // Distinct compares the anonymous objects by all five values, so a repeated student,
            // activity and timeframe yields one row; Row is added afterwards so it cannot make
            // rows unique.
            var data = data1.Distinct().Select(a =>
            {
                // The lambda captures the counter, which advances as each item is produced,
                // numbering rows 1, 2, 3 in enumeration order.
                var rowInLoop = row++;
                return new
                {
                    Row = rowInLoop,
                    a.Activity_Code,
                    a.Activity_Guid,
                    a.Period_ForwardSlash_Yard_Duty_Session_Guid,
                    a.Student_Code,
                    a.Student_Guid
                };
            });
            return data;
        }
    }
}
