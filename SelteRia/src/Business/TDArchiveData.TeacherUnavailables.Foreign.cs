using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;
using SelteRia.Model.TDArchive;


namespace SelteRia.Business
{
    /// <summary>
    /// Helper methods for interacting with TDArchive data.
    /// </summary>
    public partial class TDArchiveData
    {
        /// <summary>
        /// Gets all teachers based on a calendar created from a TDArchive
        /// </summary>
        /// <param name="calendarId">The ID of the calendar</param>
        /// <param name="date">The current date</param>
        /// <param name="page">The current page number</param>
        /// <param name="pageSize">The number of record for each page</param>
        /// <param name="userId">The ID of the request user</param>
        public static async Task<IEnumerable<TDS_TeachersArchive>> Teachers_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // Paging and date filtering are handled by IOAccess, and the result is mapped to the
            // archive model.
            var mTeachers = await IOAccess.IO_Teachers(calendarId, date, page, pageSize, userId);

            return Model.Mapping.DataConvert.Map<IEnumerable<TDS_TeachersArchive>>(mTeachers);
        }

        /// <summary>
        /// Gets all teachers based on a calendar created from a TDArchive
        /// </summary>
        /// <param name="calendarId">The ID of the calendar</param>
        /// <param name="date">The current date</param>
        /// <param name="userId">The ID of the request user</param>
        public static async Task<IEnumerable<TDS_TeachersArchive>> Teachers_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            // This overload takes a date but no paging.
            var mTeachers = await IOAccess.IO_Teachers(calendarId, date, userId);

            return Model.Mapping.DataConvert.Map<IEnumerable<TDS_TeachersArchive>>(mTeachers);
        }

        /// <summary>
        /// Gets all teachers based on a calendar created from a TDArchive
        /// </summary>
        /// <param name="calendarId">The ID of the calendar</param>
        /// <param name="userId">The ID of the request user</param>
        public static async Task<IEnumerable<TDS_TeachersArchive>> Teachers_ListForCalendar(int calendarId, int userId)
        {
            // This overload takes neither date nor paging.
            var mTeachers = await IOAccess.IO_Teachers(calendarId, userId);

            return Model.Mapping.DataConvert.Map<IEnumerable<TDS_TeachersArchive>>(mTeachers);
        }

        /// <summary>
        /// Gets TeacherClass records for given period for the given calendar.
        /// </summary>
        /// <param name="calendarId">The ID of the calendar</param>
        /// <param name="date">Current date</param>
        /// <param name="dayId">The day ID</param>
        /// <param name="timeframeOrderNo">The timeframe order number</param>
        /// <param name="teacherCode">The teacher code</param>
        /// <param name="userId">The ID of the calling user (for security validation)</param>
        public static async Task<IEnumerable<TeacherClass>> TeacherClass_ForPeriodForCalendar(int calendarId, DateTime date, int dayId, int timeframeOrderNo, string teacherCode, int userId)
        {
            // Passed straight through to IOAccess, which receives the calling user for validation.
            return await IOAccess.IO_TeacherClass_ForPeriod(calendarId, date, dayId, timeframeOrderNo, teacherCode, userId);
        }

        /// <summary>
        /// Gets the TeacherYardDuty record for given period for the given calendar.
        /// </summary>
        /// <param name="calendarId">The ID of the calendar</param>
        /// <param name="date">Current date</param>
        /// <param name="dayId">The day ID</param>
        /// <param name="timeframeOrderNo">The timeframe order number</param>
        /// <param name="teacherCode">The teacher code</param>
        /// <param name="userId">The ID of the calling user (for security validation)</param>
        public static async Task<Model.IOMapping.TeacherYardDuty> TeacherYardDuty_ForPeriodForCalendar(int calendarId, DateTime date, int dayId, int timeframeOrderNo, string teacherCode, int userId)
        {
            return await IOAccess.IO_TeacherYardDuty_ForPeriod(calendarId, date, dayId, timeframeOrderNo, teacherCode, userId);
        }

        /// <summary>
        /// Gets all teacher unavailable records for a calendar created from a TDArchive
        /// </summary>
        /// <param name="calendarId">The ID of the calendar</param>
        /// <param name="date">The current date</param>
        /// <param name="userId">The ID of the request user</param>
        public static async Task<IEnumerable<TDS_TeacherUnavailablesArchive>> TeacherUnavailables_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            var mTeacherUnavaliables = await IOAccess.IO_TeacherUnavailables(calendarId, date, userId);

            return Model.Mapping.DataConvert.Map<IEnumerable<TDS_TeacherUnavailablesArchive>>(mTeacherUnavaliables);
        }

        /// <summary>
        /// Gets all teacher unavailable records for a calendar created from a TDArchive
        /// </summary>
        /// <param name="calendarId">The ID of the calendar</param>
        /// <param name="date">The current date</param>
        /// <param name="page">The current page number</param>
        /// <param name="pageSize">The number of record for each page</param>
        /// <param name="userId">The ID of the request user</param>
        public static async Task<IEnumerable<TDS_TeacherUnavailablesArchive>> TeacherUnavailables_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            var mTeacherUnavaliables = await IOAccess.IO_TeacherUnavailables(calendarId, date, page, pageSize, userId);

            return Model.Mapping.DataConvert.Map<IEnumerable<TDS_TeacherUnavailablesArchive>>(mTeacherUnavaliables);
        }

        /// <summary>
        /// Gets all teacher yard duty unavailable records for a calendar created from a TDArchive
        /// </summary>
        /// <param name="calendarId">The ID of the calendar</param>
        /// <param name="date">The current date</param>
        /// <param name="page">The current page number</param>
        /// <param name="pageSize">The number of record for each page</param>
        /// <param name="userId">The ID of the request user</param>
        public static async Task<IEnumerable<TDS_TeacherYardDutyUnavailablesArchive>> TeacherYardDutyUnavailables_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            var mTeacherYardDutyUnavaliables = await IOAccess.IO_TeacherYardDutyUnavailables(calendarId, date, page, pageSize, userId);

            return Model.Mapping.DataConvert.Map<IEnumerable<TDS_TeacherYardDutyUnavailablesArchive>>(mTeacherYardDutyUnavaliables);
        }

        /// <summary>
        /// Gets all teacher yard duty unavailable records for a calendar created from a TDArchive
        /// </summary>
        /// <param name="calendarId">The ID of the calendar</param>
        /// <param name="date">The current date</param>
        /// <param name="userId">The ID of the request user</param>
        public static async Task<IEnumerable<TDS_TeacherYardDutyUnavailablesArchive>> TeacherYardDutyUnavailables_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            // This overload returns all records for the date without paging.
            var mTeacherYardDutyUnavaliables = await IOAccess.IO_TeacherYardDutyUnavailables(calendarId, date, userId);

            return Model.Mapping.DataConvert.Map<IEnumerable<TDS_TeacherYardDutyUnavailablesArchive>>(mTeacherYardDutyUnavaliables);
        }
    }
}
