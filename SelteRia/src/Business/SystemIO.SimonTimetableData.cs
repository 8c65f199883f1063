/*
 * Left-joins timetable entries to the teacher's lesson cancellations and projects each match into
 * a flat row of day, period, class, room and staff code.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using SelteRia.Model;
using SelteRia.Model.Daily;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// Returns anonymous rows as a non-generic IEnumerable, so callers can only read them
        /// untyped.
        /// </summary>
        private static IEnumerable GetSimonTimetableData(IEnumerable<TimetableData> timetables, BaseTeacherDOData teacherData, BaseRoomDOData roomDoData)
        {
            // GroupJoin with DefaultIfEmpty keeps unmatched entries. An entry matching two
            // cancellations yields two rows. Any match blanks the room; otherwise the replacement
            // room wins over the regular one.
            return timetables
                .GroupJoin(teacherData.LessonCancellations,
                a => new { a.CourseGroupRowId, a.TimeframeOrderNo },
                b => new { CourseGroupRowId = b.GroupRowID, b.TimeframeOrderNo },
                (a, b1) => new { a, b1 })
                .SelectMany(a => a.b1.DefaultIfEmpty(), (a, b) => new
                {
                    DayNo = a.a.DayNo,
                    PeriodNo = a.a.PeriodNo,
                    ClassCode = a.a.ClassCode,
                    RoomCode = b is null ? a.a.ReplacementRoom ?? a.a.RoomCode : "",
                    StaffCode = a.a.Teacher.Code
                });
        }
    }
}
