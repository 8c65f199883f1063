/*
 * Builds a comma-separated text table of the lessons running on a given date. It first finds which
 * timetable day the date falls on, then joins the timeframes with the timetable entries. Teacher
 * and room replacements are laid over them by group row and timeframe order, and cancelled lessons
 * are dropped. It writes one row per distinct lesson, ordered by period. Replacement teachers'
 * keys are looked up in the regular teacher list first and then in the emergency list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
namespace SelteRia.Business
{
    public partial class SystemIO
    {
 static async   Task<string> GetMasterTimetableTodayDetails(BaseArchiveData basedata,IEnumerable<TimetableData> timetable,BaseTeacherDOData teachrData, IEnumerable<TimeframeArchive> timeframes,BaseRoomDOData roomDOData, IEnumerable<TeacherDetail> teacherList, IEnumerable<EmergencyTeacher> emTeacherList,int calendarId,DateTime currentDate,int userId)
        {
           
            // The day record's Order is the timetable day number; only timeframes whose Day.Order
            // equals it survive the filter in the big query below.
            var cDay = await DailyOrganiser.TimetableDayData.GetTimetableArchiveDay_FromDate(calendarId, currentDate, userId);

            var dayNo =cDay.Order;

            StringBuilder result = new StringBuilder();
            // Room replacements get their timeframe order from the matching room availability. The
            // inner join with basedata.Rooms keeps only replacements whose replacement code names
            // a known room. Rows with a DuplicateRoomReplacementID are skipped, so only the
            // non-duplicate replacement for a slot is used.
            var roomReplacementData = roomDOData.RoomReplacements
                                       .Join(roomDOData.RoomAvailabilities, a => a.RoomAvailabilityID, b => b.ID, (a, b) => new { a, b })
                                       .Join(basedata.Rooms, a1 => a1.a.ReplacementRoomCode,c=>c.Code, (a1, c) => new { a1, c })
                                       .Where(a2 => a2.a1.a.DuplicateRoomReplacementID == null)
                                       .Select(a3 => new { GroupRowId = a3.a1.a.GroupRowID, RoomCode = a3.a1.a.ReplacementRoomCode, TimeframeOrder = a3.a1.b.TimeframeOrderNo }).ToList();
            // Teacher replacements take their timeframe order from the linked absence. The two
            // left joins allow a replacement code found in neither teacher list; the key then
            // falls back from the regular teacher to the emergency teacher, then to an empty
            // string. Rows without a GroupRowID are dropped, and Distinct removes identical rows,
            // since anonymous types compare by value.
            var teacherReplacementData = teachrData.TeacherReplacements
                                            .Join(teachrData.TeacherAbsences, a => a.TeacherAbsenceID, b => b.ID, (a, b) => new { a, b })
                                            .GroupJoin(teacherList, a => a.a.ReplacementTeacherCode, c => c.Code, (a, c1) => new { a, c1 })
                                            .SelectMany(a => a.c1.DefaultIfEmpty(), (a, c) => new { a.a, c })
                                            .GroupJoin(emTeacherList,a1=>a1.a.a.ReplacementTeacherCode,d=>d.Code,(a1,d1)=>new {a1,d1})
                                            .SelectMany(a=>a.d1.DefaultIfEmpty(),(a,d)=>new {a.a1,d})
                                            .Where(a1=>a1.a1.a.a.GroupRowID!=null)
                                            .Select(a2 => new { TeacherCode = a2.a1.a.a.ReplacementTeacherCode, TimeframeOrder =a2.a1.a.b.TimeframeOrderNo, GroupRowId = a2.a1.a.a.GroupRowID, TeacherGuid = a2.a1.c != null ? a2.a1.c.TeacherKey.ToString() : a2.d != null ? a2.d.TeacherKey.ToString() : "" }).ToList().Distinct();
            // Each join matches on the pair (GroupRowID, TimeframeOrderNo), which works because
            // anonymous keys compare field by field. The teacher and room joins are left joins, so
            // lessons without a replacement are kept. The cancellation join keeps only rows where
            // no cancellation matched, so any cancelled slot disappears. If two replacements match
            // one slot, both rows stay unless they become identical after projection.
            var masterTimetableTodayDetails = timeframes.Join(timetable, d => d.PeriodId, a => a.PeriodId, (d, a) => new { d, a })
                                                    .GroupJoin(teacherReplacementData, a => new {
                                                        RGid = a.a.GroupRowID,
                                                        TimeFrd = a.a.TimeframeOrderNo
                                                    }, b => new
                                                    {
                                                        RGid = b.GroupRowId,
                                                        TimeFrd = b.TimeframeOrder
                                                    }, (a, b1) => new { a, b1 })
                                                    .SelectMany(a => a.b1.DefaultIfEmpty(), (a, b) => new { a.a, b })
                                                    .GroupJoin(roomReplacementData, a => new
                                                    {
                                                        RGid = a.a.a.GroupRowID,
                                                        TimeFrd = a.a.a.TimeframeOrderNo
                                                    }, c => new
                                                    {
                                                        RGid = c.GroupRowId,
                                                        TimeFrd = c.TimeframeOrder
                                                    }, (a, c1) => new { a, c1 })
                                                    .SelectMany(a => a.c1.DefaultIfEmpty(), (a, c) => new { a.a, c })
                                                    .GroupJoin(teachrData.LessonCancellations, a => new
                                                    {
                                                        RGid = a.a.a.a.GroupRowID,
                                                        TimeFrd = a.a.a.a.TimeframeOrderNo
                                                    }, cancel => new
                                                    {
                                                        RGid = cancel.GroupRowID,
                                                        TimeFrd = cancel.TimeframeOrderNo
                                                    }, (a, cancels) => new { a, cancels })
                                                   .SelectMany(a => a.cancels.DefaultIfEmpty(), (a, cancel) => new { a, cancel })
                                                   .Where(a => a.cancel == null && a.a.a.a.a.d.Day.Order == dayNo) 
                                                   .Select(a => new
                                                   {
                                                       No = a.a.a.a.a.d.Period.Order,
                                                       DayCode = a.a.a.a.a.d.Day.Code,
                                                       DayNo = a.a.a.a.a.a.DayNo,
                                                       PeriodCode = a.a.a.a.a.d.Period.Code,
                                                       RollClassCode = a.a.a.a.a.a.RollClass.Code,
                                                       ClassCode = a.a.a.a.a.a.ClassCode,
                                                       TeacherCode = a.a.a.a.b != null ? a.a.a.a.b.TeacherCode : a.a.a.a.a.a != null ? a.a.a.a.a.a.TimetabledTeacher.Code : "",
                                                       RoomCode = a.a.a.c != null ? a.a.a.c.RoomCode : a.a.a.a.a.a.RoomCode,
                                                       TeacherGuid = a.a.a.a.b != null ? a.a.a.a.b.TeacherGuid : a.a.a.a.a.a != null ? a.a.a.a.a.a.TimetabledTeacher.TeacherKey.ToString() : "",
                                                       PeriodGuid = a.a.a.a.a.d.Period.PeriodKey
                                                   }).Distinct().OrderBy(x => x.No).ToList();
            // The header names the columns in the same order the data rows are written below.
            result.Append("\"No\", \"Day Code\", \"Period Code\", \"Period Guid\" , \"Roll Class Code\", \"Class Code\", \"Teacher Code\", \"Teacher Guid\",\"Room Code\", ");
            result.Append("\r\n");
            // Rows arrive ordered by period order number (No). Rows with equal No keep their
            // relative order, because OrderBy is a stable sort.
            foreach (var item in masterTimetableTodayDetails)
            {

                {
                    // The teacher and room come from the replacement when there is one, otherwise
                    // from the timetable entry. Both GUID columns go through AddCurlyBraces.
                    // TeacherGuid can be an empty string when the replacement teacher was in
                    // neither list. DayNo is projected but not written.
                    result.Append(item.No.ToString()+ "," + item.DayCode + "," + item.PeriodCode + "," + AddCurlyBraces(Convert.ToString(item.PeriodGuid)) + "," + item.RollClassCode + "," + item.ClassCode + "," + item.TeacherCode + "," + AddCurlyBraces(Convert.ToString(item.TeacherGuid)) + "," + item.RoomCode);
                       
                    // Each row, like the header, ends with a CRLF pair.
                    result.Append("\r\n");
                 } 
            }
            // When no lesson matches the day, the result holds only the header line.
            return result.ToString();
        }
    }

}
