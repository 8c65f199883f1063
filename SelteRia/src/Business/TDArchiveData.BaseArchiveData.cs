/*
 * Builds archived timetable snapshots for one calendar as BaseArchiveData objects, each filled
 * from the result sets of a stored procedure call. GetBaseArchiveData covers a span of days: it
 * maps each day to the start of the archive range that holds it, then merges one data bundle for
 * each distinct range start. GetBaseArchiveDataAll and GetBaseArchiveDataForTeacher each read a
 * single date, the second through a procedure filtered by teacher code. Both also report the start
 * and end of the archive period around that date. All three load the calendar with the requestor's
 * id before reading anything, and copy rows out of a primary-connection context that is disposed
 * at the end of its using block.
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
        /// <summary>
        /// Returns every archived entity type for each day from startDate to endDate inclusive. The
        /// rows of each distinct archive range touched by the span are concatenated into one
        /// object.
        /// </summary>
        public static async Task<Model.TDArchive.BaseArchiveData> GetBaseArchiveData(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            var calendar = await Business.DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId); //implicit security check in here

            var result = new Model.TDArchive.BaseArchiveData();

            // The teacher import is awaited, with null as its second argument, before any archive
            // range or bundle is read.
            await Business.DailyOrganiser.CalendarData.ImportTeachersForCalendar(calendarId, null, requestorId);

            // One list per result type. Each list accumulates rows from every bundle fetched below
            // with no de-duplication, so a row returned by two bundles appears twice in the
            // result.
            var baseDays = new List<Model.TDArchive.TDS_DaysArchive>();
            var basePeriods = new List<Model.TDArchive.TDS_PeriodsArchive>();
            var baseTimetables = new List<Model.TDArchive.TDS_TimetablesArchive>();
            var baseClasses = new List<Model.TDArchive.TDS_ClassesArchive>();
            var baseCourses = new List<Model.TDArchive.TDS_CoursesArchive>();
            var baseClassGroups = new List<Model.TDArchive.TDS_ClassGroupsArchive>();
            var baseRollClasses = new List<Model.TDArchive.TDS_RollClassesArchive>();
            var baseRooms = new List<Model.TDArchive.TDS_RoomsArchive>();
            var baseMeetings = new List<Model.TDArchive.TDS_MeetingsArchive>();
            var baseMeetingAllocations = new List<Model.TDArchive.TDS_MeetingAllocationsArchive>();
            var baseYardDutySessions = new List<Model.TDArchive.TDS_YardDutySessionsArchive>();
            var baseYardDutyAreas = new List<Model.TDArchive.TDS_YardDutyAreasArchive>();
            var baseMRCGs = new List<Model.TDArchive.TDS_MRCGArchive>();
            var baseMRCGClassGroups = new List<Model.TDArchive.TDS_MRCGClassGroupsArchive>();
            var baseRoomUnavailables = new List<Model.TDArchive.TDS_RoomUnavailablesArchive>();
            var baseTeacherUnavailables = new List<Model.TDArchive.TDS_TeacherUnavailablesArchive>();
            var baseTeacherYardDutyAreaUnavailables = new List<Model.TDArchive.TDS_YardDutyAreaUnavailablesArchive>();
            var baseStudentLessons = new List<Model.TDArchive.TDS_StudentLessonsArchive>();
            var baseTimetableEdits = new List<Model.TDArchive.TDS_TimetableEditsArchive>();
            var baseMeetingTeachers = new List<Model.TDArchive.TDS_MeetingTeachersArchive>();
            var baseFaculties = new List<Model.TDArchive.TDS_FacultiesArchive>();
            var baseFacultyGroups = new List<Model.TDArchive.TDS_FacultyGroupsArchive>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Each entry's Value pairs a start date (Item1) with an optional end date (Item2).
                // A null end means the range is open and covers every later day.
                var archiveRanges = await GetArchiveRanges(calendarId, requestorId);

                var dateRanges = new List<DateTime>();

                // The bounds are inclusive. If startDate is after endDate the loop runs zero
                // times, no bundle is fetched, and every collection in the result is an empty
                // list.
                for (var eachDate = startDate; eachDate <= endDate; eachDate = eachDate.AddDays(1))
                {
                    // Each day is mapped to the start of the first range covering it. If no range
                    // covers the day, FirstOrDefault yields default(DateTime), DateTime.MinValue,
                    // and that value is then fetched like any other date.
                    dateRanges.Add(archiveRanges.Where(x => x.Value.Item1 <= eachDate && (x.Value.Item2 == null || x.Value.Item2.Value >= eachDate)).Select(p => p.Value.Item1).FirstOrDefault());
                }

                // Days in the same range share a start date, so Distinct leaves one entry per
                // range. Example: ranges running day 1 to day 9 and from day 10 open-ended, span
                // day 8 to day 11, map to day 1, day 1, day 10, day 10, giving two procedure calls
                // instead of four.
                dateRanges = dateRanges.Distinct().ToList();

                foreach (var selectedDate in dateRanges)
                {
                    // The range start date, not the requested day, is passed as the snapshot date,
                    // so each bundle holds the whole range's data.
                    var data = await db.StoredProcedures.PTD_DataBundle(calendarId, selectedDate);

                    // GetResult takes the bundle's result sets one after another, so the order of
                    // these calls follows the order the procedure returns them in.
                    baseDays.AddRange(data.GetResult<Model.TDArchive.TDS_DaysArchive>());
                    basePeriods.AddRange(data.GetResult<Model.TDArchive.TDS_PeriodsArchive>());
                    baseTimetables.AddRange(data.GetResult<Model.TDArchive.TDS_TimetablesArchive>());
                    baseClasses.AddRange(data.GetResult<Model.TDArchive.TDS_ClassesArchive>());
                    baseCourses.AddRange(data.GetResult<Model.TDArchive.TDS_CoursesArchive>());
                    baseClassGroups.AddRange(data.GetResult<Model.TDArchive.TDS_ClassGroupsArchive>());
                    baseRollClasses.AddRange(data.GetResult<Model.TDArchive.TDS_RollClassesArchive>());
                    baseRooms.AddRange(data.GetResult<Model.TDArchive.TDS_RoomsArchive>());
                    baseMeetings.AddRange(data.GetResult<Model.TDArchive.TDS_MeetingsArchive>());
                    baseMeetingAllocations.AddRange(data.GetResult<Model.TDArchive.TDS_MeetingAllocationsArchive>());
                    baseYardDutySessions.AddRange(data.GetResult<Model.TDArchive.TDS_YardDutySessionsArchive>());
                    baseYardDutyAreas.AddRange(data.GetResult<Model.TDArchive.TDS_YardDutyAreasArchive>());
                    baseMRCGs.AddRange(data.GetResult<Model.TDArchive.TDS_MRCGArchive>());
                    baseMRCGClassGroups.AddRange(data.GetResult<Model.TDArchive.TDS_MRCGClassGroupsArchive>());
                    baseRoomUnavailables.AddRange(data.GetResult<Model.TDArchive.TDS_RoomUnavailablesArchive>());
                    baseTeacherUnavailables.AddRange(data.GetResult<Model.TDArchive.TDS_TeacherUnavailablesArchive>());
                    baseTeacherYardDutyAreaUnavailables.AddRange(data.GetResult<Model.TDArchive.TDS_YardDutyAreaUnavailablesArchive>());
                    baseStudentLessons.AddRange(data.GetResult<Model.TDArchive.TDS_StudentLessonsArchive>());
                    baseTimetableEdits.AddRange(data.GetResult<Model.TDArchive.TDS_TimetableEditsArchive>());
                    baseMeetingTeachers.AddRange(data.GetResult<Model.TDArchive.TDS_MeetingTeachersArchive>());
                    baseFaculties.AddRange(data.GetResult<Model.TDArchive.TDS_FacultiesArchive>());
                    baseFacultyGroups.AddRange(data.GetResult<Model.TDArchive.TDS_FacultyGroupsArchive>());
                }

                // The lists are enumerated into place inside the using block, before the context
                // is disposed.
                result.Days = baseDays;
                result.Periods = basePeriods;
                result.Timetables = baseTimetables;
                result.Classes = baseClasses;
                result.Courses = baseCourses;
                result.ClassGroups = baseClassGroups;
                result.RollClasses = baseRollClasses;
                result.Rooms = baseRooms;
                result.Meetings = baseMeetings;
                result.MeetingAllocations = baseMeetingAllocations;
                result.YardDutySessions = baseYardDutySessions;
                result.YardDutyAreas = baseYardDutyAreas;
                result.MRCGs = baseMRCGs;
                result.MRCGClassGroups = baseMRCGClassGroups;
                result.RoomUnavailables = baseRoomUnavailables;
                result.TeacherUnavailables = baseTeacherUnavailables;
                result.TeacherYardDutyAreaUnavailables = baseTeacherYardDutyAreaUnavailables;
                result.StudentLessons = baseStudentLessons;
                result.TimetableEdits = baseTimetableEdits;
                result.MeetingTeachers = baseMeetingTeachers;
                result.Faculties = baseFaculties;
                result.FacultyGroups = baseFacultyGroups;
            }

            return result;
        }

        /// <summary>
        /// Returns the full snapshot for one date, together with the bounds of the archive period
        /// that date falls in.
        /// </summary>
        public static async Task<Model.TDArchive.BaseArchiveData> GetBaseArchiveDataAll(int calendarId, DateTime selectedDate,
            int requestorId)
        {
            var result = new Model.TDArchive.BaseArchiveData();
            Calendar calendar = await DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);

            using (TDSContext db = new TDSContext(ConnectionType.Primary))
            {
                // The open context is passed in so the archive lookup reuses this connection.
                var archives = await GetValidArchivesAll(calendarId, db);

                // archive1 is the latest archive starting on or before the date, and archive2 is
                // the earliest starting after it. Example: archives starting day 1 and day 10 with
                // day 5 selected give StartDate day 1 and EndDate day 9.
                var archive1 = archives.Where(a => a.StartDate.Date <= selectedDate).OrderByDescending(a => a.StartDate).FirstOrDefault();
                var archive2 = archives.Where(a => a.StartDate.Date > selectedDate).OrderBy(a => a.StartDate).FirstOrDefault();

                // Before the first archive there is no archive1, and in the last archive there is
                // no archive2. The matching bound then keeps the model's default value.
                if (archive1 != null)
                {
                    result.StartDate = archive1.StartDate;
                }
                if (archive2 != null)
                {
                    result.EndDate = archive2.StartDate.AddDays(-1);
                }

                // Unlike GetBaseArchiveData, the bundle is requested for selectedDate itself
                // rather than for the start of its archive range.
                var data = await db.StoredProcedures.PTD_DataBundle(calendarId, selectedDate);

                // ToArray copies each result set while the context is still open.
                result.Days = data.GetResult<Model.TDArchive.TDS_DaysArchive>().ToArray();
                result.Periods = data.GetResult<Model.TDArchive.TDS_PeriodsArchive>().ToArray();
                result.Timetables = data.GetResult<Model.TDArchive.TDS_TimetablesArchive>().ToArray();
                result.Classes = data.GetResult<Model.TDArchive.TDS_ClassesArchive>().ToArray();
                result.Courses = data.GetResult<Model.TDArchive.TDS_CoursesArchive>().ToArray();
                result.ClassGroups = data.GetResult<Model.TDArchive.TDS_ClassGroupsArchive>().ToArray();
                result.RollClasses = data.GetResult<Model.TDArchive.TDS_RollClassesArchive>().ToArray();
                result.Rooms = data.GetResult<Model.TDArchive.TDS_RoomsArchive>().ToArray();
                result.Meetings = data.GetResult<Model.TDArchive.TDS_MeetingsArchive>().ToArray();
                result.MeetingAllocations = data.GetResult<Model.TDArchive.TDS_MeetingAllocationsArchive>().ToArray();
                result.YardDutySessions = data.GetResult<Model.TDArchive.TDS_YardDutySessionsArchive>().ToArray();
                result.YardDutyAreas = data.GetResult<Model.TDArchive.TDS_YardDutyAreasArchive>().ToArray();
                result.MRCGs = data.GetResult<Model.TDArchive.TDS_MRCGArchive>().ToArray();
                result.MRCGClassGroups = data.GetResult<Model.TDArchive.TDS_MRCGClassGroupsArchive>().ToArray();
                result.RoomUnavailables = data.GetResult<Model.TDArchive.TDS_RoomUnavailablesArchive>().ToArray();
                result.TeacherUnavailables = data.GetResult<Model.TDArchive.TDS_TeacherUnavailablesArchive>().ToArray();
                result.TeacherYardDutyAreaUnavailables = data.GetResult<Model.TDArchive.TDS_YardDutyAreaUnavailablesArchive>().ToArray();
                result.StudentLessons = data.GetResult<Model.TDArchive.TDS_StudentLessonsArchive>().ToArray();
                result.TimetableEdits = data.GetResult<Model.TDArchive.TDS_TimetableEditsArchive>().ToArray();
                result.MeetingTeachers = data.GetResult<Model.TDArchive.TDS_MeetingTeachersArchive>().ToArray();
                result.Faculties = data.GetResult<Model.TDArchive.TDS_FacultiesArchive>().ToArray();
                result.FacultyGroups = data.GetResult<Model.TDArchive.TDS_FacultyGroupsArchive>().ToArray();
            }

            return result;
        }

        /// <summary>
        /// Returns the snapshot for one date, limited to what the teacher-filtered procedure
        /// returns for teacherCode, plus the same archive period bounds as GetBaseArchiveDataAll.
        /// </summary>
        public static async Task<Model.TDArchive.BaseArchiveData> GetBaseArchiveDataForTeacher(int calendarId, DateTime selectedDate,
            string teacherCode, int requestorId)
        {
            // Calendar access for the requestor is checked explicitly before the calendar is
            // loaded.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            //implicit security check in here
            Calendar calendar = await DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);

            var result = new Model.TDArchive.BaseArchiveData();

            using (TDSContext db = new TDSContext(ConnectionType.Primary))
            {
                var archives = await GetValidArchivesAll(calendarId, db);

                // The period bounds are worked out exactly as in GetBaseArchiveDataAll: StartDate
                // comes from the latest archive starting on or before the date, EndDate is the day
                // before the next archive starts.
                var archive1 = archives.Where(a => a.StartDate.Date <= selectedDate).OrderByDescending(a => a.StartDate).FirstOrDefault();
                var archive2 = archives.Where(a => a.StartDate.Date > selectedDate).OrderBy(a => a.StartDate).FirstOrDefault();

                if (archive1 != null)
                {
                    result.StartDate = archive1.StartDate;
                }

                if (archive2 != null)
                {
                    result.EndDate = archive2.StartDate.AddDays(-1);
                }

                // The teacher code is passed straight to the procedure, which returns a different
                // set of result sets from PTD_DataBundle.
                var data = await db.StoredProcedures.SA_PublishedTimetableForTeacher(calendarId, selectedDate, teacherCode);
                
                // This list reads YardDuties and TeacherYardDutyUnavailables. It reads no Rooms,
                // YardDutyAreaUnavailables, MeetingTeachers, Faculties or FacultyGroups, so those
                // properties keep the model's defaults.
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

            return result;
        }
    }
}
