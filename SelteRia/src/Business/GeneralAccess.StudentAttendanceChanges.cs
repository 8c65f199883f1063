/*
 * Builds a comma-separated text report of student attendance changes. It combines the change
 * records with student, course, class group, roll class, class, timeframe, timetable, room and
 * teacher data. The method runs a chain of inner joins, so a change appears only if every lookup
 * finds a match. It then writes one quoted row per resulting combination under a fixed title line
 * and header row.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using SelteRia.Business.DailyOrganiser;
using Newtonsoft.Json;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        /// <summary>
        /// Returns the report text. Each row gives the student, the period, and the normal and new
        /// roll class and class, plus the room and teacher timetabled for the new class in that
        /// period.
        /// </summary>
        private static async Task<string> GetStudentAttendanceChanges(int calendarId, DateTime date, int requestorId)
        {
            var calendar = await DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);

            // The first four joins after the student follow NewGroupRowID through course, class
            // group, roll class and class. The next four repeat that path from NormalGroupRowID.
            // The nested anonymous types explain the a.a.a chains. Distinct drops rows whose
            // members all compare equal.
            var attendanceChanges = StudentData.StudentAttendanceChanges
                    .Join(StudentsList, p => p.StudentCode, q => q.Code, (p, q) => new { p, q })
                    .Join(BaseData.Courses, a => a.p.NewGroupRowID, crnew => crnew.GroupRowID, (a, crnew) => new { a, crnew })
                    .Join(BaseData.ClassGroups, a => a.crnew.ClassGroupID, cgNew => cgNew.ID, (a, cgNew) => new { a, cgNew })
                    .Join(BaseData.RollClasses, a => a.cgNew.RollClassID, rcNew => rcNew.ID, (a, rcNew) => new { a, rcNew })
                    .Join(BaseData.Classes, a => a.a.a.crnew.ClassID, clNew => clNew.ID, (a, clNew) => new { a, clNew })
                    .Join(BaseData.Courses, a => a.a.a.a.a.p.NormalGroupRowID, crNorm => crNorm.GroupRowID, (a, crNorm) => new { a, crNorm })
                    .Join(BaseData.ClassGroups, a => a.crNorm.ClassGroupID, cgNorm => cgNorm.ID, (a, cgNorm) => new { a, cgNorm })
                    .Join(BaseData.RollClasses, a => a.cgNorm.RollClassID, rcNorm => rcNorm.ID, (a, rcNorm) => new { a, rcNorm })
                    .Join(BaseData.Classes, a => a.a.a.crNorm.ClassID, clNorm => clNorm.ID, (a, clNorm) =>
                    new
                    {
                        AttendanceChange = a.a.a.a.a.a.a.a.p,
                        Student = a.a.a.a.a.a.a.a.q,
                        NormalRollClass = a.rcNorm.Code,
                        NormalClass = clNorm.Code,
                        NewRollClass = a.a.a.a.a.rcNew.Code,
                        NewClass = a.a.a.a.clNew.Code,
                        NewClassID = a.a.a.a.clNew.ID
                    })
                    .Distinct();

            // Only timeframes with a PeriodId take part, matched on TimeframeOrderNo equal to
            // Order, so changes in timeframes without a period are left out.
            var attendanceChangePeriods = attendanceChanges.Join(Timeframes.Where(x => x.PeriodId.HasValue), p => p.AttendanceChange.TimeframeOrderNo, q => q.Order, (p, q) => new { p.AttendanceChange, q.Period, p.Student, p.NormalRollClass, p.NormalClass, p.NewRollClass, p.NewClass, p.NewClassID }).Distinct();

// Title line, then the quoted column header row, each ending in "\n".
var result = new StringBuilder();
            result.Append("$Student Attendance Changes?");
            result.Append("\n");
            result.Append("\"No\",\"Student\",\"Period\",\"Normal Roll Class\",\"Normal Class\",\"New Roll Class\",\"New Class\",\"New Room\",\"New Teacher\"");
            result.Append("\n");
            // Row numbers start at 0, so the first data row is "0".
            int index = 0;
            // The timetable key casts NewClassID to int? so both anonymous key types match. A
            // change with no timetable entry, room or teacher is omitted. Several matching entries
            // give several rows.
            foreach (var item in attendanceChangePeriods.Join(BaseData.Timetables, p => new {PeriodID = p.Period.ID, ClassID = (int?)p.NewClassID}, r => new {PeriodID = r.PeriodID, ClassID = r.ClassID}, (p, r) => new {p, r}).Join(BaseData.Rooms, a => a.r.RoomID, s => s.ID, (a,s) => new { a, s }).Join(TeacherList, a => a.a.r.TeacherID, t => t.ArchiveTeacherID, (a, t) => new { AttendanceChangeDetails = a.a.p, Period = a.a.p.Period, NewRoom = a.s.Code, NewTeacher = t.Code }).Distinct())
            {
                // Names are written family name first, for example "Smith Anna".
                string studentName = (item.AttendanceChangeDetails.Student.FamilyName + " " + item.AttendanceChangeDetails.Student.FirstName);

                // Fields follow the header order. index++ uses the current value and then
                // increments it.
                result.Append(AddDoubleQuote(index++.ToString()) + "," + AddDoubleQuote(studentName) + "," + AddDoubleQuote(item.Period.Code) + "," + AddDoubleQuote(item.AttendanceChangeDetails.NormalRollClass) + "," + AddDoubleQuote(item.AttendanceChangeDetails.NormalClass)
                    + "," + AddDoubleQuote(item.AttendanceChangeDetails.NewRollClass) + "," + AddDoubleQuote(item.AttendanceChangeDetails.NewClass) + "," + AddDoubleQuote(item.NewRoom) + "," + AddDoubleQuote(item.NewTeacher));
                result.Append("\n");
            }

return result.ToString();
        }
    }
}
