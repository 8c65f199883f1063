/*
 * Builds CSV text listing the student attendance changes for one calendar and day. Each change is
 * joined to its normal and new course's class and roll class, the new class's timetabled room and
 * teacher for the change's period in the given archive, and the student's name. The result is a
 * header row followed by one row per joined match.
 */
using System;
using System.Linq;
using System.Text;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        private static string GetNStudCh(int calendarId, DateTime date, int archiveId, int requestorId)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Drops the time of day, so 10:30 on a given day becomes midnight. The later equality
            // test is exact, so only changes stored at midnight of that day match.
            DateTime baseDate = new DateTime(date.Year, date.Month, date.Day);

            // All joins are inner: a change lacking a course, period, timetable entry, room,
            // teacher or student yields no row, and one matching several timetable entries yields
            // several rows. Timeframes without a PeriodId are excluded, and a null timetable
            // ClassID is treated as 0.
            var stcs = from stc in StudentData.StudentAttendanceChanges
                       join crsNew in BaseData.Courses on stc.NewGroupRowID equals crsNew.GroupRowID
                       join clNew in BaseData.Classes on crsNew.ClassID equals clNew.ID
                       join cgNew in BaseData.ClassGroups on crsNew.ClassGroupID equals cgNew.ID
                       join rcNew in BaseData.RollClasses on cgNew.RollClassID equals rcNew.ID
                       join crsNorm in BaseData.Courses on stc.NormalGroupRowID equals crsNorm.GroupRowID
                       join clNorm in BaseData.Classes on crsNorm.ClassID equals clNorm.ID
                       join cgNorm in BaseData.ClassGroups on crsNorm.ClassGroupID equals cgNorm.ID
                       join rcNorm in BaseData.RollClasses on cgNorm.RollClassID equals rcNorm.ID
                       join tf in Timeframes.Where(p => p.PeriodId != null) on stc.TimeframeOrderNo equals tf.Order
                       join tt in BaseData.Timetables
                           on new { PeriodId = tf.PeriodId ?? 0, ClassId = clNew.ID }
                           equals new { PeriodId = tt.PeriodID, ClassId = tt.ClassID ?? 0 }
                       join rm in BaseData.Rooms on tt.RoomID equals rm.ID
                       join ate in TeacherList on tt.TeacherID equals ate.ArchiveTeacherID
                       join st in StudentsList on stc.StudentCode equals st.Code
                       where stc.CalendarID == calendarId && stc.Date == baseDate && tt.TDArchiveID == archiveId && tf.TDArchiveID == archiveId
                       select new
                       {
                           stc.StudentCode,
                           StudentName = st.FamilyName + " " + st.FirstName,
                           Date = stc.Date.ToString(),
                           PeriodNo = tf.Period.Code,
                           RollClassCode = rcNorm.Code,
                           ClassCode = clNorm.Code,
                           RollClassCodeNew = rcNew.Code,
                           ClassCodeNew = clNew.Code,
                           RoomCode = rm.Code,
                           TeacherCode = ate.Code
                       };

            // The column order here must stay in step with the field order appended in the loop
            // below.
            stringBuilder.Append("\"Student Name\",\"Date\",\"Period No\",\"Normal Roll Class\",\"Normal Class\",\"New Roll Class\",\"New Class\",\"New Teacher\",\"New Room\",\"Student Code\"");
            stringBuilder.Append("\n");

            foreach (var stc in stcs)
            {
                stringBuilder.Append
                (
                    AddDoubleQuote(stc.StudentName) + "," +
                    AddDoubleQuote(stc.Date) + "," +
                    AddDoubleQuote(stc.PeriodNo) + "," +
                    AddDoubleQuote(stc.RollClassCode) + "," +
                    AddDoubleQuote(stc.ClassCode) + "," +
                    AddDoubleQuote(stc.RollClassCodeNew) + "," +
                    AddDoubleQuote(stc.ClassCodeNew) + "," +
                    AddDoubleQuote(stc.TeacherCode) + "," +
                    AddDoubleQuote(stc.RoomCode) + "," +
                    AddDoubleQuote(stc.StudentCode)
                );
                // Rows end with a bare "\n", and the last row also gets one.
                stringBuilder.Append("\n");
            }

            // With no matching changes, the result is the header line alone.
            return stringBuilder.ToString();
        }
    }
}
