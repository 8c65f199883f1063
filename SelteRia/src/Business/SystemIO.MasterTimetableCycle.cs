/*
 * Builds CSV text of a master timetable cycle from archived base and teacher data. A LINQ query
 * pairs each timeframe with the timetable rows for its period, then sorts by day order. A quoted
 * header line and one comma-joined line per row are appended to a StringBuilder, and the text is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelteRia.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static string GetMasterTimetableCycleDetails(BaseArchiveData baseData, BaseTeacherArchiveData baseTcData, IEnumerable<TimeframeArchive> timeframes)
        {
            StringBuilder sb = new StringBuilder();
            // Inner joins drop timetable rows lacking a class, room, course, class group, roll
            // class or teacher archive. The join to timeframes matches on period alone, so a
            // timetable row repeats under every day whose timeframe uses that period. The group
            // join with DefaultIfEmpty and the null filter keep only timeframes that have matches.
            var ttRecordsToWrite = (from tf in timeframes                                    
                                    join ti in (from ti in baseData.Timetables
                                                join cl in baseData.Classes on ti.ClassID equals cl.ID
                                                join r in baseData.Rooms on ti.RoomID equals r.ID
                                                join co in baseData.Courses on cl.ID equals co.ClassID
                                                join cg in baseData.ClassGroups on co.ClassGroupID equals cg.ID
                                                join rc in baseData.RollClasses on cg.RollClassID equals rc.ID
                                                join ate in baseTcData.TeacherArchives on ti.TeacherID equals ate.ID
                                                select new { ti.PeriodID, ClassCode = cl.Code, TeacherCode = ate.Code, RoomCode = r.Code, RollClassCode = rc.Code, TeacherGuid = ate.TeacherKey }) on tf.PeriodId equals ti.PeriodID into ti1
                                    from ti in ti1.DefaultIfEmpty()
                                    join pe in baseData.Periods on tf.PeriodId equals pe.ID
                                    join da in baseData.Days on tf.DayID equals da.ID
                                    where ti != null
                                    select new { No = da.Order, DayCode = da.Code, PeriodCode = pe.Code, RollClassCode = ti.RollClassCode, ClassCode = ti.ClassCode, TeacherCode = ti.TeacherCode, RoomCode = ti.RoomCode, TeacherGuid = ti.TeacherGuid, PeriodGuid = pe.PeriodKey})
                           .Distinct()
                           .ToList()
                           .OrderBy(o => o.No);
            
            sb.Append("\"No\", \"Day Code\", \"Period Code\", \"Roll Class Code\", \"Class Code\", \"Teacher Code\", \"Room Code\", \"Teacher Guid\", \"Period Guid\" ");
            sb.Append("\r\n");
            
            foreach (var ttRecordToWrite in ttRecordsToWrite)
            {
                // Values are joined unquoted, so a code containing a comma would shift later
                // columns.
                sb.Append(ttRecordToWrite.No.ToString() + "," + ttRecordToWrite.DayCode + "," + ttRecordToWrite.PeriodCode + "," + ttRecordToWrite.RollClassCode + "," + ttRecordToWrite.ClassCode + "," + ttRecordToWrite.TeacherCode + "," + ttRecordToWrite.RoomCode + "," + AddCurlyBraces(Convert.ToString(ttRecordToWrite.TeacherGuid)) + "," + AddCurlyBraces(Convert.ToString(ttRecordToWrite.PeriodGuid)));
                sb.Append("\r\n");
            }

            // With no matching rows, only the header line is returned.
            return sb.ToString();
        }
    }
}
