/*
 * Gives read access to published timetable archives and handles publishing, all through
 * TDArchiveData. Most kinds of archived record come with up to four actions: _Count and _List by
 * "tdArchiveId", _Get by "itemId", and _ListForCalendar by "calendarId" and "date", with lists
 * paged by "page" and "pageSize". The unavailability and link kinds (group, meeting, room, teacher
 * and yard-duty unavailables, faculty and meeting teachers, MRCG class groups) have no _Get.
 * Writes are limited to the publish actions, TDArchive_Update and Students_UpdateOrders. A few
 * actions work through a new TDArchiveData instance; no state is kept between requests.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;
using SelteRia.Model.TDArchive;
using TDArchive = SelteRia.Model.TDArchive.TDArchive;

namespace SelteRia.Services
{
    /// <summary>
    /// Paging keys here are "page" and "pageSize", not the "pageIndex" used by TasksController.
    /// </summary>
    public class TimetablesPublishedController : ServiceController
    {
        /// <summary>
        /// One int for the archive in "tdArchiveId"; Allocations_List pages through that archive.
        /// </summary>
        public Task<int> Allocations_Count([FromBody] JObject body) =>
            TDArchiveData.Allocations_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// Only the item id goes to Allocations_Single; no archive id is read.
        /// </summary>
        public Task<TDS_AllocationsArchive> Allocations_Get([FromBody] JObject body) =>
            TDArchiveData.Allocations_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// "page" and "pageSize" go straight through, so their base and limits are set by
        /// Allocations_List.
        /// </summary>
        public Task<IEnumerable<TDS_AllocationsArchive>> Allocations_List([FromBody] JObject body) =>
            TDArchiveData.Allocations_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Reads "calendarId" and "date" in place of an archive id, then pages the same way.
        /// </summary>
        public Task<IEnumerable<TDS_AllocationsArchive>> Allocations_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.Allocations_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Class groups follow the allocation pattern, starting with a count per archive.
        /// </summary>
        public Task<int> ClassGroups_Count([FromBody] JObject body) =>
            TDArchiveData.ClassGroups_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One class group by "itemId" via ClassGroups_Single.
        /// </summary>
        public Task<TDS_ClassGroupsArchive> ClassGroups_Get([FromBody] JObject body) =>
            TDArchiveData.ClassGroups_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged class groups for one archive.
        /// </summary>
        public Task<IEnumerable<TDS_ClassGroupsArchive>> ClassGroups_List([FromBody] JObject body) =>
            TDArchiveData.ClassGroups_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged class groups chosen by calendar and date instead of archive id.
        /// </summary>
        public Task<IEnumerable<TDS_ClassGroupsArchive>> ClassGroups_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.ClassGroups_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of classes in one archive.
        /// </summary>
        public Task<int> Classes_Count([FromBody] JObject body) =>
            TDArchiveData.Classes_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One class by "itemId".
        /// </summary>
        public Task<TDS_ClassesArchive> Classes_Get([FromBody] JObject body) =>
            TDArchiveData.Classes_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged classes of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_ClassesArchive>> Classes_List([FromBody] JObject body) =>
            TDArchiveData.Classes_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged classes by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_ClassesArchive>> Classes_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.Classes_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// No page keys are read, so GetRollClassList returns its whole result for the calendar,
        /// date and "rollClass" string in one response.
        /// </summary>
        public Task<IEnumerable<TDS_ClassesArchive>> Classes_ListForRollClass([FromBody] JObject body) =>
            TDArchiveData.GetRollClassList(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<string>("rollClass"), RequestorId);

        /// <summary>
        /// Count of courses in one archive.
        /// </summary>
        public Task<int> Courses_Count([FromBody] JObject body) =>
            TDArchiveData.Courses_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One course by "itemId".
        /// </summary>
        public Task<TDS_CoursesArchive> Courses_Get([FromBody] JObject body) =>
            TDArchiveData.Courses_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged courses of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_CoursesArchive>> Courses_List([FromBody] JObject body) =>
            TDArchiveData.Courses_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged courses by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_CoursesArchive>> Courses_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.Courses_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Returns a TDArchive from "calendarId" and "date"; TDArchive_Current returns the same
        /// type but starts from "archiveGroupId".
        /// </summary>
        public Task<TDArchive> CurrentTimetableArchive([FromBody] JObject body) =>
            TDArchiveData.CurrentTDArchive(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// Count of days in one archive.
        /// </summary>
        public Task<int> Days_Count([FromBody] JObject body) =>
            TDArchiveData.Days_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One day by "itemId".
        /// </summary>
        public Task<TDS_DaysArchive> Days_Get([FromBody] JObject body) =>
            TDArchiveData.Days_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged days of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_DaysArchive>> Days_List([FromBody] JObject body) =>
            TDArchiveData.Days_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged days by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_DaysArchive>> Days_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.Days_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged days chosen by "groupId" rather than archive or calendar.
        /// </summary>
        public Task<IEnumerable<TDS_DaysArchive>> Days_ListForGroup([FromBody] JObject body) =>
            TDArchiveData.Days_ListForGroup(body.Arg<int>("groupId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of faculties in one archive.
        /// </summary>
        public Task<int> Faculties_Count([FromBody] JObject body) =>
            TDArchiveData.Faculties_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One faculty by "itemId".
        /// </summary>
        public Task<TDS_FacultiesArchive> Faculties_Get([FromBody] JObject body) =>
            TDArchiveData.Faculties_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged faculties of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_FacultiesArchive>> Faculties_List([FromBody] JObject body) =>
            TDArchiveData.Faculties_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged faculties by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_FacultiesArchive>> Faculties_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.Faculties_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of faculty groups in one archive.
        /// </summary>
        public Task<int> FacultyGroups_Count([FromBody] JObject body) =>
            TDArchiveData.FacultyGroups_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One faculty group by "itemId".
        /// </summary>
        public Task<TDS_FacultyGroupsArchive> FacultyGroups_Get([FromBody] JObject body) =>
            TDArchiveData.FacultyGroups_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged faculty groups of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_FacultyGroupsArchive>> FacultyGroups_List([FromBody] JObject body) =>
            TDArchiveData.FacultyGroups_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged faculty groups by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_FacultyGroupsArchive>> FacultyGroups_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.FacultyGroups_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Faculty teachers have a count and two lists but no single-item Get.
        /// </summary>
        public Task<int> FacultyTeachers_Count([FromBody] JObject body) =>
            TDArchiveData.FacultyTeachers_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// Paged faculty teachers of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_FacultyTeachersArchive>> FacultyTeachers_List([FromBody] JObject body) =>
            TDArchiveData.FacultyTeachers_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged faculty teachers by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_FacultyTeachersArchive>> FacultyTeachers_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.FacultyTeachers_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Maps int keys to a start DateTime and an optional end; a null Item2 leaves that range
        /// without an end.
        /// </summary>
        public Task<Dictionary<int,Tuple<DateTime,DateTime?>>> GetArchiveRanges([FromBody] JObject body) =>
            TDArchiveData.GetArchiveRanges(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Same keys as GetBaseArchiveData; the two differ only in the TDArchiveData method they
        /// call.
        /// </summary>
        public Task<BaseArchiveData> GetBaseArchiveDataAll([FromBody] JObject body) =>
            TDArchiveData.GetBaseArchiveDataAll(body.Arg<int>("calendarId"), body.Arg<DateTime>("selectedDate"), RequestorId);

        /// <summary>
        /// Reads the date from "selectedDate", whereas the _ListForCalendar actions read "date".
        /// </summary>
        public Task<BaseArchiveData> GetBaseArchiveData([FromBody] JObject body) =>
            TDArchiveData.GetBaseArchiveData(body.Arg<int>("calendarId"), body.Arg<DateTime>("selectedDate"), RequestorId);

        /// <summary>
        /// Passes a "studentCode" string as well as calendar and selected date.
        /// </summary>
        public Task<BaseArchiveData> GetBaseArchiveDataForStudent([FromBody] JObject body) =>
            TDArchiveData.GetBaseArchiveDataForStudent(body.Arg<int>("calendarId"), body.Arg<DateTime>("selectedDate"), body.Arg<string>("studentCode"), RequestorId);

        /// <summary>
        /// Same as the student variant, with a "teacherCode" string.
        /// </summary>
        public Task<BaseArchiveData> GetBaseArchiveDataForTeacher([FromBody] JObject body) =>
            TDArchiveData.GetBaseArchiveDataForTeacher(body.Arg<int>("calendarId"), body.Arg<DateTime>("selectedDate"), body.Arg<string>("teacherCode"), RequestorId);

        /// <summary>
        /// Returns the separate BaseTeacherArchiveData type from calendar and selected date only.
        /// </summary>
        public Task<BaseTeacherArchiveData> GetBaseTeacherArchiveData([FromBody] JObject body) =>
            TDArchiveData.GetBaseTeacherArchiveData(body.Arg<int>("calendarId"), body.Arg<DateTime>("selectedDate"), RequestorId);

        /// <summary>
        /// Reads the same three keys as GetBaseArchiveDataForStudent but calls
        /// GetReplacementArchiveDataForStudent.
        /// </summary>
        public Task<BaseArchiveData> GetReplacementArchiveDataForStudent([FromBody] JObject body) =>
            TDArchiveData.GetReplacementArchiveDataForStudent(body.Arg<int>("calendarId"), body.Arg<DateTime>("selectedDate"), body.Arg<string>("studentCode"), RequestorId);

        public Task<BaseArchiveData> GetReplacementArchiveDataForTeacher([FromBody] JObject body) =>
            TDArchiveData.GetBaseArchiveData(body.Arg<int>("calendarId"), body.Arg<DateTime>("selectedDate"), body.Arg<string>("teacherCode"), RequestorId);

        /// <summary>
        /// Reads only "teacherId"; no calendar or date.
        /// </summary>
        public Task<SingleTeacherArchiveData> GetSingleTeacherArchiveData([FromBody] JObject body) =>
            TDArchiveData.GetSingleTeacherArchiveData(body.Arg<int>("teacherId"), RequestorId);

        /// <summary>
        /// Group unavailables have a count and lists only, no Get.
        /// </summary>
        public Task<int> GroupUnavailables_Count([FromBody] JObject body) =>
            TDArchiveData.GroupUnavailables_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// Paged group unavailables of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_GroupUnavailablesArchive>> GroupUnavailables_List([FromBody] JObject body) =>
            TDArchiveData.GroupUnavailables_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged group unavailables by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_GroupUnavailablesArchive>> GroupUnavailables_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.GroupUnavailables_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// MRCG class groups: count and lists only, no Get.
        /// </summary>
        public Task<int> MRCGClassGroups_Count([FromBody] JObject body) =>
            TDArchiveData.MRCGClassGroups_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// Paged MRCG class groups of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_MRCGClassGroupsArchive>> MRCGClassGroups_List([FromBody] JObject body) =>
            TDArchiveData.MRCGClassGroups_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged MRCG class groups by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_MRCGClassGroupsArchive>> MRCGClassGroups_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.MRCGClassGroups_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of MRCGs in one archive.
        /// </summary>
        public Task<int> MRCGs_Count([FromBody] JObject body) =>
            TDArchiveData.MRCGs_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One MRCG by "itemId" via MRCGs_Single.
        /// </summary>
        public Task<TDS_MRCGArchive> MRCGs_Get([FromBody] JObject body) =>
            TDArchiveData.MRCGs_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged MRCGs of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_MRCGArchive>> MRCGs_List([FromBody] JObject body) =>
            TDArchiveData.MRCGs_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged MRCGs by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_MRCGArchive>> MRCGs_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.MRCGs_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of meeting allocations in one archive.
        /// </summary>
        public Task<int> MeetingAllocations_Count([FromBody] JObject body) =>
            TDArchiveData.MeetingAllocations_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One meeting allocation by "itemId".
        /// </summary>
        public Task<TDS_MeetingAllocationsArchive> MeetingAllocations_Get([FromBody] JObject body) =>
            TDArchiveData.MeetingAllocations_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged meeting allocations of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_MeetingAllocationsArchive>> MeetingAllocations_List([FromBody] JObject body) =>
            TDArchiveData.MeetingAllocations_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged meeting allocations by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_MeetingAllocationsArchive>> MeetingAllocations_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.MeetingAllocations_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Meeting teachers: count and lists only, no Get.
        /// </summary>
        public Task<int> MeetingTeachers_Count([FromBody] JObject body) =>
            TDArchiveData.MeetingTeachers_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// Paged meeting teachers of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_MeetingTeachersArchive>> MeetingTeachers_List([FromBody] JObject body) =>
            TDArchiveData.MeetingTeachers_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged meeting teachers by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_MeetingTeachersArchive>> MeetingTeachers_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.MeetingTeachers_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Meeting unavailables: count and lists only.
        /// </summary>
        public Task<int> MeetingUnavailables_Count([FromBody] JObject body) =>
            TDArchiveData.MeetingUnavailables_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// Paged meeting unavailables of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_MeetingUnavailablesArchive>> MeetingUnavailables_List([FromBody] JObject body) =>
            TDArchiveData.MeetingUnavailables_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged meeting unavailables by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_MeetingUnavailablesArchive>> MeetingUnavailables_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.MeetingUnavailables_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of meetings in one archive.
        /// </summary>
        public Task<int> Meetings_Count([FromBody] JObject body) =>
            TDArchiveData.Meetings_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One meeting by "itemId".
        /// </summary>
        public Task<TDS_MeetingsArchive> Meetings_Get([FromBody] JObject body) =>
            TDArchiveData.Meetings_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged meetings of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_MeetingsArchive>> Meetings_List([FromBody] JObject body) =>
            TDArchiveData.Meetings_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged meetings by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_MeetingsArchive>> Meetings_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.Meetings_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of periods in one archive.
        /// </summary>
        public Task<int> Periods_Count([FromBody] JObject body) =>
            TDArchiveData.Periods_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One period by "itemId".
        /// </summary>
        public Task<TDS_PeriodsArchive> Periods_Get([FromBody] JObject body) =>
            TDArchiveData.Periods_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged periods of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_PeriodsArchive>> Periods_List([FromBody] JObject body) =>
            TDArchiveData.Periods_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged periods by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_PeriodsArchive>> Periods_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.Periods_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Calls the Periods_List overload with "dayId" in place of page arguments, so the result
        /// is not paged.
        /// </summary>
        public Task<IEnumerable<TDS_PeriodsArchive>> Periods_ListForDay([FromBody] JObject body) =>
            TDArchiveData.Periods_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("dayId"), RequestorId);

        /// <summary>
        /// Count of roll classes in one archive.
        /// </summary>
        public Task<int> RollClasses_Count([FromBody] JObject body) =>
            TDArchiveData.RollClasses_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One roll class by "itemId".
        /// </summary>
        public Task<TDS_RollClassesArchive> RollClasses_Get([FromBody] JObject body) =>
            TDArchiveData.RollClasses_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged roll classes of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_RollClassesArchive>> RollClasses_List([FromBody] JObject body) =>
            TDArchiveData.RollClasses_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged roll classes by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_RollClassesArchive>> RollClasses_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.RollClasses_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged roll classes chosen by "groupId".
        /// </summary>
        public Task<IEnumerable<TDS_RollClassesArchive>> RollClasses_ListForGroup([FromBody] JObject body) =>
            TDArchiveData.RollClasses_ListForGroup(body.Arg<int>("groupId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Room unavailables: count and lists only, no Get.
        /// </summary>
        public Task<int> RoomUnavailables_Count([FromBody] JObject body) =>
            TDArchiveData.RoomUnavailables_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// Paged room unavailables of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_RoomUnavailablesArchive>> RoomUnavailables_List([FromBody] JObject body) =>
            TDArchiveData.RoomUnavailables_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged room unavailables by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_RoomUnavailablesArchive>> RoomUnavailables_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.RoomUnavailables_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Looks a room up by its string "code" for the calendar and date, where Rooms_Get uses
        /// "itemId".
        /// </summary>
        public Task<TDS_RoomsArchive> Room_Get_FromCode([FromBody] JObject body) =>
            TDArchiveData.Room_FromCode_FromCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Returns TDS_TimetablesArchive rows, not rooms, for "roomCode" on the calendar's date,
        /// with no paging.
        /// </summary>
        public Task<IEnumerable<TDS_TimetablesArchive>> Rooms_ClassListForCalendar([FromBody] JObject body) =>
            TDArchiveData.Rooms_ClassListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("roomCode"), RequestorId);

        /// <summary>
        /// Count of rooms in one archive.
        /// </summary>
        public Task<int> Rooms_Count([FromBody] JObject body) =>
            TDArchiveData.Rooms_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One room by "itemId".
        /// </summary>
        public Task<TDS_RoomsArchive> Rooms_Get([FromBody] JObject body) =>
            TDArchiveData.Rooms_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged rooms of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_RoomsArchive>> Rooms_List([FromBody] JObject body) =>
            TDArchiveData.Rooms_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged rooms by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_RoomsArchive>> Rooms_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.Rooms_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of student lessons in one archive.
        /// </summary>
        public Task<int> StudentLessons_Count([FromBody] JObject body) =>
            TDArchiveData.StudentLessons_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One student lesson by "itemId".
        /// </summary>
        public Task<TDS_StudentLessonsArchive> StudentLessons_Get([FromBody] JObject body) =>
            TDArchiveData.StudentLessons_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged student lessons of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_StudentLessonsArchive>> StudentLessons_List([FromBody] JObject body) =>
            TDArchiveData.StudentLessons_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged student lessons by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_StudentLessonsArchive>> StudentLessons_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.StudentLessons_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of students in one archive.
        /// </summary>
        public Task<int> Students_Count([FromBody] JObject body) =>
            TDArchiveData.Students_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// The only count that reads "calendarId" and "date" instead of an archive id.
        /// </summary>
        public Task<int> Students_CountForCalendar([FromBody] JObject body) =>
            TDArchiveData.Students_CountForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// One student by "itemId".
        /// </summary>
        public Task<TDS_StudentsArchive> Students_Get([FromBody] JObject body) =>
            TDArchiveData.Students_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged students of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_StudentsArchive>> Students_List([FromBody] JObject body) =>
            TDArchiveData.Students_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged students by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_StudentsArchive>> Students_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.Students_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Saves order values from a TDS_StudentsArchiveOrder array under "items" and returns a
        /// sequence of TDS_StudentsArchive.
        /// </summary>
        public Task<IEnumerable<TDS_StudentsArchive>> Students_UpdateOrders([FromBody] JObject body) =>
            TDArchiveData.Students_UpdateOrders(body.Arg<TDS_StudentsArchiveOrder[]>("items"), RequestorId);

        /// <summary>
        /// Gives a bool for the group in "archiveGroupId" and "startDate", scoped by SchoolId.
        /// </summary>
        public Task<bool> TDArchive_Blocked([FromBody] JObject body) =>
            TDArchiveData.TD_Blocked(SchoolId, body.Arg<int>("archiveGroupId"), body.Arg<DateTime>("startDate"), RequestorId);

        /// <summary>
        /// Reads no body and counts archives across SchoolId.
        /// </summary>
        public Task<int> TDArchive_Count() =>
            TDArchiveData.TD_Count(SchoolId, RequestorId);

        /// <summary>
        /// Resolves a TDArchive from "archiveGroupId" and "date".
        /// </summary>
        public Task<TDArchive> TDArchive_Current([FromBody] JObject body) =>
            TDArchiveData.TD_Current(body.Arg<int>("archiveGroupId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// One archive by "itemId" via TD_Single.
        /// </summary>
        public Task<TDArchive> TDArchive_Get([FromBody] JObject body) =>
            TDArchiveData.TD_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Bodyless TD_List overload; returns TDS_SystemPublishedFileDetails rather than TDArchive,
        /// unpaged.
        /// </summary>
        public Task<IEnumerable<TDS_SystemPublishedFileDetails>> TDArchive_ListAll() =>
            TDArchiveData.TD_List(SchoolId, RequestorId);

        /// <summary>
        /// Paged TD_List overload over the whole school.
        /// </summary>
        public Task<IEnumerable<TDArchive>> TDArchive_List([FromBody] JObject body) =>
            TDArchiveData.TD_List(SchoolId, body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged archives chosen by "groupId".
        /// </summary>
        public Task<IEnumerable<TDArchive>> TDArchive_ListForGroup([FromBody] JObject body) =>
            TDArchiveData.TD_ListForGroup(body.Arg<int>("groupId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged archives chosen by "tdfId".
        /// </summary>
        public Task<IEnumerable<TDArchive>> TDArchive_ListForTDF([FromBody] JObject body) =>
            TDArchiveData.TD_ListForTDF(body.Arg<int>("tdfId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Publishes the posted PublishedTimetableInfo into the group in "archiveGroupId"; like
        /// every publish action it also passes AuthenticationId and Logger.
        /// </summary>
        public Task<TDArchive> TDArchive_Publish([FromBody] JObject body) =>
            TDArchiveData.TD_Publish(SchoolId, body.Arg<int>("archiveGroupId"), body.Arg<PublishedTimetableInfo>("publishedTimetableInfo"), RequestorId, AuthenticationId, Logger);

        /// <summary>
        /// Calls TD_PublishExisting with "fileId" and null as the overwrite name, the same method
        /// PublishExistingOverwrite calls with a name.
        /// </summary>
        public Task<TDArchive> TDArchive_PublishExisting([FromBody] JObject body) =>
            TDArchiveData.TD_PublishExisting(SchoolId, body.Arg<int>("archiveGroupId"), body.Arg<int>("fileId"), null, body.Arg<PublishedTimetableInfo>("publishedTimetableInfo"), RequestorId, AuthenticationId, Logger);

        /// <summary>
        /// Same call as TDArchive_PublishExisting but with the "overwriteName" string in place of
        /// null.
        /// </summary>
        public Task<TDArchive> TDArchive_PublishExistingOverwrite([FromBody] JObject body) =>
            TDArchiveData.TD_PublishExisting(SchoolId, body.Arg<int>("archiveGroupId"), body.Arg<int>("fileId"), body.Arg<string>("overwriteName"), body.Arg<PublishedTimetableInfo>("publishedTimetableInfo"), RequestorId, AuthenticationId, Logger);

        /// <summary>
        /// TD_PublishOverwrite gets TD_Publish's arguments plus "overwriteName".
        /// </summary>
        public Task<TDArchive> TDArchive_PublishOverwrite([FromBody] JObject body) =>
            TDArchiveData.TD_PublishOverwrite(SchoolId, body.Arg<int>("archiveGroupId"), body.Arg<string>("overwriteName"), body.Arg<PublishedTimetableInfo>("publishedTimetableInfo"), RequestorId, AuthenticationId, Logger);

        /// <summary>
        /// Wraps the single "tdArchive" in a one-element array for the batch TD_Update, so the
        /// response is a sequence even for one archive.
        /// </summary>
        public Task<IEnumerable<TDArchive>> TDArchive_Update([FromBody] JObject body) =>
            TDArchiveData.TD_Update(SchoolId, new[] { body.Arg<TDArchive>("tdArchive") }, RequestorId);

        /// <summary>
        /// Each DateTimeOffset is reduced to its DateTime, keeping clock time and dropping the
        /// offset: 09:00 at +10:00 becomes 09:00. Select is lazy, so conversion runs as
        /// TD_CheckOverlap enumerates; a string comes back.
        /// </summary>
        public Task<string> TD_CheckOverlap([FromBody] JObject body) =>
            TDArchiveData.TD_CheckOverlap(SchoolId, body.Arg<int>("archiveGroupId"), body.Arg<DateTimeOffset[]>("startDates").Select(d => d.DateTime), RequestorId);

        /// <summary>
        /// Count of teacher unavailables in one archive.
        /// </summary>
        public Task<int> TeacherUnavailables_Count([FromBody] JObject body) =>
            TDArchiveData.TeacherUnavailables_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// Paged teacher unavailables of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_TeacherUnavailablesArchive>> TeacherUnavailables_List([FromBody] JObject body) =>
            TDArchiveData.TeacherUnavailables_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// The calendar variant calls GetTeacherUnavailablesByDateAccordingToArchive rather than a
        /// _ListForCalendar method.
        /// </summary>
        public Task<IEnumerable<TDS_TeacherUnavailablesArchive>> TeacherUnavailables_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.GetTeacherUnavailablesByDateAccordingToArchive(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of teacher yard-duty unavailables in one archive.
        /// </summary>
        public Task<int> TeacherYardDutyUnavailables_Count([FromBody] JObject body) =>
            TDArchiveData.TeacherYardDutyUnavailables_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// Paged teacher yard-duty unavailables of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_TeacherYardDutyUnavailablesArchive>> TeacherYardDutyUnavailables_List([FromBody] JObject body) =>
            TDArchiveData.TeacherYardDutyUnavailables_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged teacher yard-duty unavailables by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_TeacherYardDutyUnavailablesArchive>> TeacherYardDutyUnavailables_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.TeacherYardDutyUnavailables_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of teachers in one archive.
        /// </summary>
        public Task<int> Teachers_Count([FromBody] JObject body) =>
            TDArchiveData.Teachers_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One teacher by "itemId".
        /// </summary>
        public Task<TDS_TeachersArchive> Teachers_Get([FromBody] JObject body) =>
            TDArchiveData.Teachers_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged teachers of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_TeachersArchive>> Teachers_List([FromBody] JObject body) =>
            TDArchiveData.Teachers_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Creates a new TDArchiveData and calls its GetTeachers method instead of a
        /// Teachers_ListForCalendar method.
        /// </summary>
        public Task<IEnumerable<TDS_TeachersArchive>> Teachers_ListForCalendar([FromBody] JObject body) =>
            new TDArchiveData().GetTeachers(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// One timeframe by "itemId"; the action name is singular, unlike its siblings.
        /// </summary>
        public Task<TimeframeArchive> Timeframe_Get([FromBody] JObject body) =>
            TDArchiveData.Timeframe_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Count of timeframes in one archive.
        /// </summary>
        public Task<int> Timeframes_Count([FromBody] JObject body) =>
            TDArchiveData.Timeframes_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// Calls Timeframe_List, the singular name, for paged timeframes.
        /// </summary>
        public Task<IEnumerable<TimeframeArchive>> Timeframes_List([FromBody] JObject body) =>
            TDArchiveData.Timeframe_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged timeframes by calendar and date.
        /// </summary>
        public Task<IEnumerable<TimeframeArchive>> Timeframes_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.Timeframes_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of timetable edits in one archive.
        /// </summary>
        public Task<int> TimetableEdits_Count([FromBody] JObject body) =>
            TDArchiveData.TimetableEdits_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One timetable edit by "itemId".
        /// </summary>
        public Task<TDS_TimetableEditsArchive> TimetableEdits_Get([FromBody] JObject body) =>
            TDArchiveData.TimetableEdits_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged timetable edits of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_TimetableEditsArchive>> TimetableEdits_List([FromBody] JObject body) =>
            TDArchiveData.TimetableEdits_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged timetable edits by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_TimetableEditsArchive>> TimetableEdits_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.TimetableEdits_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of timetable rows in one archive.
        /// </summary>
        public Task<int> Timetables_Count([FromBody] JObject body) =>
            TDArchiveData.Timetables_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One timetable row by "itemId".
        /// </summary>
        public Task<TDS_TimetablesArchive> Timetables_Get([FromBody] JObject body) =>
            TDArchiveData.Timetables_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged timetable rows of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_TimetablesArchive>> Timetables_List([FromBody] JObject body) =>
            TDArchiveData.Timetables_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Adds a "dayCode" string between the date and the paging keys.
        /// </summary>
        public Task<IEnumerable<TDS_TimetablesArchive>> Timetables_ListForCalendarAndDay([FromBody] JObject body) =>
            TDArchiveData.Timetables_ListForCalendarAndDay(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<string>("dayCode"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged timetable rows by calendar and date, for every day.
        /// </summary>
        public Task<IEnumerable<TDS_TimetablesArchive>> Timetables_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.Timetables_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged timetable rows of one archive filtered by the "dayCode" string.
        /// </summary>
        public Task<IEnumerable<TDS_TimetablesArchive>> Timetables_List_ForDay([FromBody] JObject body) =>
            TDArchiveData.Timetables_List_ForDay(body.Arg<int>("tdArchiveId"), body.Arg<string>("dayCode"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of unscheduled duties in one archive.
        /// </summary>
        public Task<int> UnscheduledDuties_Count([FromBody] JObject body) =>
            TDArchiveData.UnscheduledDuties_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One unscheduled duty by "itemId".
        /// </summary>
        public Task<TDS_UnscheduledDutiesArchive> UnscheduledDuties_Get([FromBody] JObject body) =>
            TDArchiveData.UnscheduledDuties_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged unscheduled duties of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_UnscheduledDutiesArchive>> UnscheduledDuties_List([FromBody] JObject body) =>
            TDArchiveData.UnscheduledDuties_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged unscheduled duties by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_UnscheduledDutiesArchive>> UnscheduledDuties_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.UnscheduledDuties_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of yard duties in one archive.
        /// </summary>
        public Task<int> YardDuties_Count([FromBody] JObject body) =>
            TDArchiveData.YardDuties_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One yard duty by "itemId".
        /// </summary>
        public Task<TDS_YardDutiesArchive> YardDuties_Get([FromBody] JObject body) =>
            TDArchiveData.YardDuties_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged yard duties of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_YardDutiesArchive>> YardDuties_List([FromBody] JObject body) =>
            TDArchiveData.YardDuties_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged yard duties by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_YardDutiesArchive>> YardDuties_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.YardDuties_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count and both lists for yard-duty area unavailables each create a new TDArchiveData and
        /// call its own methods.
        /// </summary>
        public Task<int> YardDutyAreaUnavailables_Count([FromBody] JObject body) =>
            new TDArchiveData().GetYardDutyAreaUnavailableArchiveCount(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// Paged list for one archive through GetYardDutyAreaUnavailableArchiveList.
        /// </summary>
        public Task<IEnumerable<TDS_YardDutyAreaUnavailablesArchive>> YardDutyAreaUnavailables_List([FromBody] JObject body) =>
            new TDArchiveData().GetYardDutyAreaUnavailableArchiveList(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Calendar variant goes through YardDutyUnavailabilitiesGetPageable.
        /// </summary>
        public Task<IEnumerable<TDS_YardDutyAreaUnavailablesArchive>> YardDutyAreaUnavailables_ListForCalendar([FromBody] JObject body) =>
            new TDArchiveData().YardDutyUnavailabilitiesGetPageable(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of yard-duty areas in one archive.
        /// </summary>
        public Task<int> YardDutyAreas_Count([FromBody] JObject body) =>
            TDArchiveData.YardDutyAreas_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One yard-duty area by "itemId".
        /// </summary>
        public Task<TDS_YardDutyAreasArchive> YardDutyAreas_Get([FromBody] JObject body) =>
            TDArchiveData.YardDutyAreas_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged yard-duty areas of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_YardDutyAreasArchive>> YardDutyAreas_List([FromBody] JObject body) =>
            TDArchiveData.YardDutyAreas_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged yard-duty areas by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_YardDutyAreasArchive>> YardDutyAreas_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.YardDutyAreas_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Count of yard-duty sessions in one archive.
        /// </summary>
        public Task<int> YardDutySessions_Count([FromBody] JObject body) =>
            TDArchiveData.YardDutySessions_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One yard-duty session by "itemId".
        /// </summary>
        public Task<TDS_YardDutySessionsArchive> YardDutySessions_Get([FromBody] JObject body) =>
            TDArchiveData.YardDutySessions_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged yard-duty sessions of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_YardDutySessionsArchive>> YardDutySessions_List([FromBody] JObject body) =>
            TDArchiveData.YardDutySessions_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged yard-duty sessions by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_YardDutySessionsArchive>> YardDutySessions_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.YardDutySessions_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Unpaged: reads "dayId" with calendar and date, and no page keys.
        /// </summary>
        public Task<IEnumerable<TDS_YardDutySessionsArchive>> YardDutySessions_ListForDay([FromBody] JObject body) =>
            TDArchiveData.YardDutySessions_ListForDay(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("dayId"), RequestorId);

        /// <summary>
        /// Count of year levels in one archive.
        /// </summary>
        public Task<int> YearLevels_Count([FromBody] JObject body) =>
            TDArchiveData.YearLevels_Count(body.Arg<int>("tdArchiveId"), RequestorId);

        /// <summary>
        /// One year level by "itemId".
        /// </summary>
        public Task<TDS_YearLevelArchive> YearLevels_Get([FromBody] JObject body) =>
            TDArchiveData.YearLevels_Single(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Paged year levels of one archive.
        /// </summary>
        public Task<IEnumerable<TDS_YearLevelArchive>> YearLevels_List([FromBody] JObject body) =>
            TDArchiveData.YearLevels_List(body.Arg<int>("tdArchiveId"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);

        /// <summary>
        /// Paged year levels by calendar and date.
        /// </summary>
        public Task<IEnumerable<TDS_YearLevelArchive>> YearLevels_ListForCalendar([FromBody] JObject body) =>
            TDArchiveData.YearLevels_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);
    }
}
