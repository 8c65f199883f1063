/*
 * Builds the archived timetable data a teacher sees on a date from the calendar's most recent
 * valid published replacement roster instance. Teachers are first imported into the calendar, then
 * the roster instance is looked up, then the access check runs. A stored procedure then returns
 * the result sets that fill each member of the result. With no published instance, the newly
 * constructed result comes back unfilled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Extensions;
using static SelteRia.DBData.Primary.TDSContext;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        //note: this uses the most recently published replacement roster instance
        public static async Task<Model.TDArchive.BaseArchiveData> GetReplacementArchiveDataForTeacher(int calendarId,
            DateTime selectedDate, string teacherCode, int requestorId)
        {
            var result = new Model.TDArchive.BaseArchiveData();

            // The import runs first, ahead of both the roster lookup and the access check.
            await Business.DailyOrganiser.CalendarData.ImportTeachersForCalendar(calendarId, null, requestorId);

            var previousPublishedReplacementArchiveId = await Business.DailyOrganiser.GetValidPreviousPublishedReplacementRosterInstanceId(calendarId, selectedDate);

            // With no instance found, the method returns here, so neither the access check nor the
            // procedure call happens.
            if (previousPublishedReplacementArchiveId == null)
            {
                return result;
            }

            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            //implicit security check in here
            Calendar calendar = await DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);

            using (TDSContext db = new TDSContext(ConnectionType.Primary))
            {
                // The procedure is given the roster instance ID along with the date and teacher
                // code, so every set it returns belongs to that one instance.
                var data = await db.StoredProcedures.SA_ReplacementTimetableForTeacher(calendarId, previousPublishedReplacementArchiveId.Value, selectedDate, teacherCode);

                // The instance ID is recorded so the caller knows which published roster the data
                // came from.
                result.ReplacementArchiveId = previousPublishedReplacementArchiveId;
                // Each member is filled from the procedure's output by result type and
                // materialized with ToArray inside the using block, before the context is
                // disposed.
                result.Days = data.GetResult<Model.TDArchive.TDS_DaysArchive>().ToArray();
                result.Periods = data.GetResult<Model.TDArchive.TDS_PeriodsArchive>().ToArray();
                result.Timetables = data.GetResult<Model.TDArchive.TDS_TimetablesArchive>().ToArray();
                result.Classes = data.GetResult<Model.TDArchive.TDS_ClassesArchive>().ToArray();
                result.Courses = data.GetResult<Model.TDArchive.TDS_CoursesArchive>().ToArray();
                result.ClassGroups = data.GetResult<Model.TDArchive.TDS_ClassGroupsArchive>().ToArray();
                result.RollClasses = data.GetResult<Model.TDArchive.TDS_RollClassesArchive>().ToArray();
                result.Meetings = data.GetResult<Model.TDArchive.TDS_MeetingsArchive>().ToArray();
                result.MeetingAllocations = data.GetResult<Model.TDArchive.TDS_MeetingAllocationsArchive>().ToArray();
                result.YardDutySessions = data.GetResult<Model.TDArchive.TDS_YardDutySessionsArchive>().ToArray();
                result.YardDutyAreas = data.GetResult<Model.TDArchive.TDS_YardDutyAreasArchive>().ToArray();
                result.YardDuties = data.GetResult<Model.TDArchive.TDS_YardDutiesArchive>().ToArray();
                result.MRCGs = data.GetResult<Model.TDArchive.TDS_MRCGArchive>().ToArray();
                result.MRCGClassGroups = data.GetResult<Model.TDArchive.TDS_MRCGClassGroupsArchive>().ToArray();
                result.RoomUnavailables = data.GetResult<Model.TDArchive.TDS_RoomUnavailablesArchive>().ToArray();
                result.TeacherUnavailables = data.GetResult<Model.TDArchive.TDS_TeacherUnavailablesArchive>().ToArray();
                result.TeacherYardDutyUnavailables = data.GetResult<Model.TDArchive.TDS_TeacherYardDutyUnavailablesArchive>().ToArray();
                result.StudentLessons = data.GetResult<Model.TDArchive.TDS_StudentLessonsArchive>().ToArray();
                result.TimetableEdits = data.GetResult<Model.TDArchive.TDS_TimetableEditsArchive>().ToArray();
            }

            // Reaching this line means the instance existed and every member listed above has been
            // assigned.
            return result;
        }
    }
}
