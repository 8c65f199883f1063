/*
 * Turns a teacher's class roll into rows of display strings, and hashes the text that digest
 * stored procedures return for a folder, a timetable, a published timetable or the organiser. The
 * roll method reads the roll and the archived students for the calendar and joins them. It then
 * builds a header row plus one row per joined student, and the display options decide whether
 * extra information gets its own columns or is folded into the code column. Each digest method
 * opens its own primary context, awaits one stored procedure, disposes the context and hashes the
 * string. The nested classes are plain property holders, and two of them carry XML serialization
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;

using Microsoft.Data.SqlClient;

using ZenvaFen.Hashing;

using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.StaffStudentAP;
using SelteRia.Model.TDArchive;


using AutoMapper.Execution;

using Microsoft.Data.SqlClient.Server;

namespace SelteRia.Business
{
    //This is a miscellaneas class that's should not have any business logic or consider trasnfered to Logic
    public partial class SystemIO
    {
        /// <summary>
        /// Returns a jagged array whose first row is the header and whose later rows are students,
        /// with each student row built in the same column order as the header. Roll entries that
        /// have no matching archived student produce no row, because the join is inner.
        /// </summary>
        public static async Task<IEnumerable<string[]>> GetRollForTeacherClass(int calendarId, int userId, string teacherCode, int tfOrderNum, DateTime date, StaffStudentAP.Student.StudentDisplayOptions sdo)
        {
            var roll = await StaffStudentAP.Student.GetRollForTeacherClass(calendarId, teacherCode, userId, tfOrderNum, date);

            var archiveStudents = await TDArchiveData.Students_ListForCalendar(calendarId, date, userId);

            // Only roll entries whose To is null or empty are kept, and each is matched to
            // archived students by StudentID equal to ID; an archive ID that appears twice gives
            // that student two rows.
            var ars = roll.Students.Where(a => String.IsNullOrEmpty(a.To)).Join(
                archiveStudents,
                a => a.StudentID,
                b => b.ID,
                (a, b) => new { At = a.At, ActivityTeacherCode = a.ActivityTeacherCode, st = b }).ToArray();

            // The teacher column is added only when the joined rows span at least two distinct
            // activity teacher codes; with no rows or a single teacher it is left out.
            var includeTeachers = ars.GroupBy(a => a.ActivityTeacherCode).Select(b => b).Count() > 1;

            // Slot 0 is kept for the header, so with 3 joined students the array holds 4 rows.
            var res = new string[ars.Length + 1][];

            var headerRow = new List<string>() { "Name", "Code", "ClassCode" };
            if (includeTeachers)
                headerRow.Add("TeacherCode");

            // With TableView, each extra information value becomes a column of its own; otherwise
            // it is appended to the Code column.
            if (sdo.TableView)
            {
                foreach (var s in sdo.AddInfoValue)
                    headerRow.Add(StaffStudentAP.Student.StudentDisplayOptions.HeaderforAddI(s));
            }
            else
            {
                // Index 1 is the Code column, so two extra values with headers H1 and H2 turn it
                // into "Code/H1/H2".
                foreach (var s in sdo.AddInfoValue)
                    headerRow[1] += "/" + StaffStudentAP.Student.StudentDisplayOptions.HeaderforAddI(s);
            }
            res[0] = headerRow.ToArray();
            for(var i = 0; i < ars.Length; ++i)
            {
                var s = ars[i];
                // Name, code and class code (At) must stay in this order to line up with the
                // header's first three entries.
                var studentRow = new List<string>(){s.st.FullName, s.st.Code, s.At};
                if (includeTeachers)
                    studentRow.Add(s.ActivityTeacherCode);

                if (sdo.TableView)
                {
                    foreach (var inf in sdo.AddInfoValue)
                        studentRow.Add(StaffStudentAP.Student.StudentDisplayOptions.ValforAddI(inf, s.st));
                }
                else
                {
                    // Mirrors the header folding: a student with code C and values V1 and V2 gets
                    // "C/V1/V2" in column 1.
                    foreach (var inf in sdo.AddInfoValue)
                        studentRow[1] += "/" + StaffStudentAP.Student.StudentDisplayOptions.ValforAddI(inf, s.st);
                }
                res[i + 1] = studentRow.ToArray();
            }
            return res;
        }


        /// <summary>
        /// The digest string is read inside the using block so the context is disposed before
        /// hashing; the hash is what callers receive, not the raw procedure output.
        /// </summary>
        public static async Task<string> FolderDigest(int schoolId, int folderId)
        {
            string result = "";
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                result = await db.StoredProcedures.Digest_Folder (schoolId, folderId);
            }

            return ObjectHashing.HashString(result);
        }

        /// <summary>
        /// Same pattern as the folder digest, but scoped to a school only, through the timetable
        /// digest procedure.
        /// </summary>
        public static async Task<string> TimetableDigest(int schoolId)
        {
            string result = "";
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                result = await db.StoredProcedures.Digest_Timetable(schoolId);
            }

            return ObjectHashing.HashString(result);
        }

        /// <summary>
        /// Uses the published timetable procedure, so its hash is computed separately from the one
        /// TimetableDigest returns for the same school.
        /// </summary>
        public static async Task<string> PublishedTimetableDigest(int schoolId)
        {
            string result = "";
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                result = await db.StoredProcedures.Digest_PublishedTimetable(schoolId);
            }

            return ObjectHashing.HashString(result);
        }

        /// <summary>
        /// Hashes the organiser digest for a school, following the same open, await, dispose, hash
        /// sequence.
        /// </summary>
        public static async Task<string> OrganiserDigest(int schoolId)
        {
            string result = "";
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                result = await db.StoredProcedures.Digest_Organiser(schoolId);
            }
            return ObjectHashing.HashString(result);
        }

        /// <summary>
        /// Property holder for one timetable entry on a day and period. It keeps RoomCode and
        /// Teacher next to TimetabledRoomCode and TimetabledTeacher, so one record can carry both
        /// values; PeriodId, AbsenceDate and AvailabilityDate may be null.
        /// </summary>
        private class TimetableData
        {
            public int TimetableID { get; set; }
            public TeacherDetail Teacher { get; set; }
            public int TimeframeOrderNo { get; set; }
            public int? PeriodId { get; set; }
            public int PeriodNo { get; set; }
            public int DayNo { get; set; }
            public string ClassCode { get; set; }
            public string GroupRowID { get; set; }
            public TDS_RollClassesArchive RollClass { get; set; }
            public string RoomCode { get; set; }
            public string ReplacementRoom { get; set; }

            public string CourseGroupRowId { get; set; }

            public string TimetabledRoomCode { get; set; }
            public TeacherDetail TimetabledTeacher { get; set; }

            public DateTime? AbsenceDate { get; set; }
            public DateTime? AvailabilityDate { get; set; }
        }


        /// <summary>
        /// Property holder for a yard duty, combining session, period, day and area values with the
        /// teacher; Precedes is a plain flag.
        /// </summary>
        private class YardDutyData
        {
            public TeacherDetail Teacher { get; set; }
            public int TimeframeOrderNo { get; set; }
            public int YardDutySessionId { get; set; }
            public string YardDutySessionName { get; set; }

            public string YardDutySessionCode { get; set; }
            public int YardDutySessionNo { get; set; }
            public int PeriodNo { get; set; }
            public string PeriodName { get; set; }
            public int DayNo { get; set; }
            public bool Precedes { get; set; }
            public string AreaCode { get; set; }
            public string AreaName { get; set; }
            public int AreaNo { get; set; }
        }

        /// <summary>
        /// Pairs a person ID with a single phone number string.
        /// </summary>
        internal class PersonPhone
        {
            public int PersonID { get; set; }

            public string PhoneNumber { get; set; }
        }

        /// <summary>
        /// Property holder for a teacher's name, code, priority, address, phone, notes and three
        /// spare text fields.
        /// </summary>
        private class EmergencyTeacherData
        {
            public int Number { get; set; }
            public int Id { get; set; }
            public string Title { get; set; }
            public string FirstName { get; set; }
            public string MiddleName { get; set; }
            public string LastName { get; set; }
            public string Code { get; set; }
            public int Priority { get; set; }
            public string Address { get; set; }
            public string City { get; set; }
            public string PostCode { get; set; }
            public string State { get; set; }
            public string Phone { get; set; }
            public string Mobile { get; set; }
            public string OtherPhone { get; set; }
            public string Notes { get; set; }
            public string Email { get; set; }
            public string SpareField1 { get; set; }
            public string SpareField2 { get; set; }
            public string SpareField3 { get; set; }

        }
        /// <summary>
        /// Bundles one calendar activity day with its timeframes, teachers, rooms, roll classes,
        /// students and reasons. StudentCount is a value of its own and is not computed from
        /// Students here.
        /// </summary>
        public class StudentActivityData
        {
            public CalendarActivity Activity { get; set; }
            public CalendarActivityDay ActivityDay { get; set; }
            public string DayCode { get; set; }
            public IEnumerable<TimeframeArchive> PeriodsAndYardDuties { get; set; }
            public IEnumerable<TeacherDetail> Teachers { get; set; }
            public IEnumerable<TeacherDetail> AdditionalTeachers { get; set; }
            
            public IEnumerable<TDS_RoomsArchive> Rooms { get; set; }
            
            public IEnumerable<TDS_RoomsArchive> AdditionalRooms { get; set; }
            public IEnumerable<TDS_RollClassesArchive> RollClasses { get; set; }
            public TeacherAbsenceReason AbsenceReason { get; set; }
            public RoomAvailabilityReason RoomAvailbilityReason { get; set; }
            public IEnumerable<TDS_StudentsArchive> Students { get; set; }
            public int StudentCount { get; set; }
            public CancellationReason CancellationReason { get; set; }
        }

        /// <summary>
        /// A smaller bundle than StudentActivityData, holding the activity, its day, timeframes,
        /// teacher details and an absence reason.
        /// </summary>
        public class TeacherActivityData
        {
            public CalendarActivity Activity { get; set; }
            public CalendarActivityDay ActivityDay { get; set; }
            public string DayCode { get; set; }
            public IEnumerable<TimeframeArchive> PeriodsAndYardDuties { get; set; }
            public IEnumerable<TeacherDetail> TeacherCodes { get; set; }
            public TeacherAbsenceReason AbsenceReason { get; set; }
        }

        /// <summary>
        /// XmlSerializer writes this root under a fixed namespace, puts the list inside a Days
        /// element and writes each item as a Day element.
        /// </summary>
        [XmlRoot("DailyOrganiserDayData", Namespace = "http://www.schoolplanner.example/DODV9", IsNullable = false)]
        public class XmlDailyOrganiserDayData
        {
            [XmlArray("Days")]
            [XmlArrayItem(typeof(XmlDay), ElementName = "Day")]
            public List<XmlDay> Days { get; set; }
        }

        /// <summary>
        /// This XmlRoot applies only when an XmlDay is serialized as the top element; inside Days
        /// the array item name Day is used instead.
        /// </summary>
        [XmlRoot("DailyOrganiserDayData")]
        public class XmlDay
        {

            public string Code { get; set; }
            public string Name { get; set; }
        }
    }
}
