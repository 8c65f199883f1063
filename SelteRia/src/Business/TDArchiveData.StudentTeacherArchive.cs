/*
 * Builds archive snapshots for one student or for teachers on a chosen date. Each snapshot is
 * filled from a multi-result stored procedure read through the primary context. The student
 * snapshots first check calendar access, then find the archives in effect around the date so the
 * caller knows the span of days the data holds. A single teacher's snapshot is put together from
 * the teacher list readers, each asked for its first 5000 rows.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Pairs a calendar ID with one archive row.
        /// </summary>
        public class ArchiveCalendar
        { 
            public int CalendarId { get; set; }
            public DBData.Primary.Model.Archive_TD Archive { get; set; }
        }
        /// <summary>
        /// Returns an empty BaseArchiveData, with no dates or arrays set, when the selected date
        /// lies outside the calendar.
        /// </summary>
        public static async Task< BaseArchiveData > GetBaseArchiveDataForStudent(int calendarId, DateTime selectedDate, string studentCode, int requestorId)
        {
            Calendar calendar = await DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            BaseArchiveData result = new BaseArchiveData();
            // Only the end bound is compared by calendar day. A selectedDate late on the
            // calendar's last day therefore still passes, while the start check compares against
            // calendar.StartDate exactly as it is stored.
            if (selectedDate.Date < calendar.StartDate || selectedDate.Date > calendar.EndDate.Date)
                return result;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Find a valid archive for this student-enrolled calendar prior to the selected date, if one exists
                var archives = await GetValidArchivesAll(calendarId, db);
                // before is the latest archive starting on or before the date, and after is the
                // earliest one starting later. Together they bound the span in which the returned
                // data stays valid.
                var before = archives.Where(a => a.StartDate.Date <= selectedDate).OrderByDescending(a => a.StartDate).FirstOrDefault();
                var after = archives.Where(a => a.StartDate.Date > selectedDate).OrderBy(a => a.StartDate).FirstOrDefault();
                if (before != null)
                    result.StartDate = before.StartDate;
                // The window closes on the day before the next archive starts: if it starts on day
                // 20, EndDate is day 19. When there is no later archive, EndDate is left unset.
                if (after != null)
                    result.EndDate = after.StartDate.AddDays(-1);
                // Each result set of the procedure is mapped to its own archive type and copied
                // into an array.
                var data = await db.StoredProcedures.SU_PublishedTimetableForStudent(calendarId, selectedDate, studentCode);
                result.Days = data.GetResult<TDS_DaysArchive>().ToArray();
                result.Periods = data.GetResult<TDS_PeriodsArchive>().ToArray();
                result.Timetables = data.GetResult<TDS_TimetablesArchive>().ToArray();
                result.Classes = data.GetResult<TDS_ClassesArchive>().ToArray();
                result.Courses = data.GetResult<TDS_CoursesArchive>().ToArray();
                result.ClassGroups = data.GetResult<TDS_ClassGroupsArchive>().ToArray();
                result.RollClasses = data.GetResult<TDS_RollClassesArchive>().ToArray();
                result.MRCGs = data.GetResult<TDS_MRCGArchive>().ToArray();
                result.MRCGClassGroups = data.GetResult<TDS_MRCGClassGroupsArchive>().ToArray();
                result.TimetableEdits = data.GetResult<TDS_TimetableEditsArchive>().ToArray();
            }
            return result;
        }
        /// <summary>
        /// Unlike the base version, this has no date range check and sets no StartDate or EndDate.
        /// It fills only the timetable-related arrays from the replacement timetable procedure.
        /// </summary>
        public static async Task< BaseArchiveData > GetReplacementArchiveDataForStudent(
            int calendarId, DateTime selectedDate, string studentCode, int requestorId)
        {
            Calendar calendar = await DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            BaseArchiveData result = new BaseArchiveData();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Find a valid archive for this student-enrolled calendar prior to the selected date, if one exists
                 var archives = await GetValidArchivesAll(calendarId, db);
                var before = archives.Where(a => a.StartDate.Date <= selectedDate).OrderByDescending(a => a.StartDate).FirstOrDefault();
                var after = archives.Where(a => a.StartDate.Date > selectedDate).OrderBy(a => a.StartDate).FirstOrDefault();
                var data = await db.StoredProcedures.SU_ReplacementTimetableForStudent(calendarId, selectedDate, studentCode);
                result.Timetables = data.GetResult<TDS_TimetablesArchive>().ToArray();
                result.Classes = data.GetResult<TDS_ClassesArchive>().ToArray();
                result.Courses = data.GetResult<TDS_CoursesArchive>().ToArray();
                result.ClassGroups = data.GetResult<TDS_ClassGroupsArchive>().ToArray();
                result.RollClasses = data.GetResult<TDS_RollClassesArchive>().ToArray();
                result.MRCGs = data.GetResult<TDS_MRCGArchive>().ToArray();
                result.MRCGClassGroups = data.GetResult<TDS_MRCGClassGroupsArchive>().ToArray();
            }
            return result;
        }
        /// <summary>
        /// Reads all teacher data for the calendar and date from one bundle procedure, after a
        /// calendar access check.
        /// </summary>
        public static async Task< BaseTeacherArchiveData> GetBaseTeacherArchiveData(int calendarId, DateTime selectedDate, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            BaseTeacherArchiveData result = new BaseTeacherArchiveData();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var data = await db.StoredProcedures.PTD_TeacherDataBundle(calendarId, selectedDate);

                result.TeacherArchives = data.GetResult< TDS_TeachersArchive>();
                // Full names are built on each teacher row before the result is returned.
                foreach (TDS_TeachersArchive entry in result.TeacherArchives)
                    entry.SetFullName();
                result.TeacherUnavailables = data.GetResult< TDS_TeacherUnavailablesArchive>();
                result.TeacherYardDutyUnavailables = data.GetResult< TDS_TeacherYardDutyUnavailablesArchive>();
                result.TeacherMeetings = data.GetResult< TDS_MeetingTeachersArchive>();
                result.TeacherYardDuties = data.GetResult< TDS_YardDutiesArchive>();
                result.TeacherFaculties = data.GetResult<TDS_FacultyTeachersArchive>();
            }
            return result;
        }
        /// <summary>
        /// Each list is read as page 0 with page size 5000, so any list longer than 5000 rows is
        /// cut off. This method runs no access check itself; the shown Timetables_ListForTeacher
        /// checks access for the teacher.
        /// </summary>
        public static async Task< SingleTeacherArchiveData> GetSingleTeacherArchiveData(int teacherId, int requestorId)
        {
            SingleTeacherArchiveData result = new SingleTeacherArchiveData();
            result.TeacherUnavailables = await TeacherUnavailables_ListForTeacher(teacherId, 0, 5000, requestorId);
            result.TeacherYardDutyUnavailables = await TeacherYardDutyUnavailables_ListForTeacher(teacherId, 0, 5000, requestorId);
            result.TeacherMeetings = await MeetingTeachers_ListForTeacher(teacherId, 0, 5000, requestorId);
            result.TeacherYardDuties = await YardDuties_ListForTeacher(teacherId, 0, 5000, requestorId);
            result.TeacherTimetables = await Timetables_ListForTeacher(teacherId, 0, 5000, requestorId);
            return result;
        }
    }
}
