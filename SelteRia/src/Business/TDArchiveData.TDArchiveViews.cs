/*
 * Loads archived timetable snapshots for a calendar from the database through TDSContext and maps
 * the stored rows onto model objects. GetTDArchive finds the archive that covers a requested date.
 * It fills the lessons through GetTDArchiveLessonsBundled, then calls the other loaders one after
 * another, blocking on each, and works out the current and next timetable dates from
 * GetTDArchivesForRange. The date-keyed loaders share one pattern: they take rows whose date
 * equals the requested date, otherwise rows with no end date, then optionally page the result in
 * memory. The archive-keyed loaders filter by archive ID and page inside the query. Each loader
 * opens and disposes its own context, so no state is shared between calls.
 */
using AutoMapper;
using Azure.Messaging.ServiceBus;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using static SelteRia.Model.Teacher;
using Microsoft.Data.SqlClient;
using SelteRia.Model.TDArchive;
using Newtonsoft.Json;
using HtmlAgilityPack;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Builds the full archive view for a calendar on a date; when no archive covers the date,
        /// it returns a new TDArchive with nothing filled in.
        /// </summary>
        public static async Task<TDArchive> GetTDArchive(int calendarId, DateTime date, int userId)
        {
            var tdArchive = new TDArchive();
            using (var context = new TDSContext())
            {
                // Picks an archive whose start day is on or before the date and which is either
                // open-ended or ends on or after it. For example, an archive starting 1 March with
                // no end date matches a request for 15 March. Time of day on the stored values is
                // dropped by .Date, but the requested date is compared as passed.
                var tdArchiveDb = await context.Archive_TD.Where(a => a.CalendarId == calendarId && (a.StartDate.Date <= date && (a.EndDate == null || a.EndDate.Value.Date >= date))).FirstOrDefaultAsync();
                if (tdArchiveDb == null)
                {
                    // Second lookup, reached only when the first found nothing; it requires a
                    // stored end date.
                    tdArchiveDb = await context.Archive_TD.Where(a => a.CalendarId == calendarId && a.StartDate.Date <= date && a.EndDate!.Value.Date >= date).FirstOrDefaultAsync();
                    if (tdArchiveDb == null)
                    {
                        return tdArchive;
                    }
                }
                // Lessons must be filled first, because dayId below is read from the first lesson;
                // tdArchive is passed by ref so the bundled loader can set it.
                TDArchiveData.GetTDArchiveLessonsBundled(ref tdArchive, tdArchiveDb.ID, date, includeMRCGs: true);
                tdArchive.tdArchiveId = tdArchiveDb.ID;
                tdArchive.schoolId = tdArchiveDb.SchoolID;
                tdArchive.calendarId = tdArchiveDb.CalendarId;
                // dayId is the day number of the first bundled lesson, or 0 when that list is
                // empty.
                tdArchive.dayId = (tdArchive.lessons?.Count == 0 ? 0 : tdArchive.lessons![0].DayNumber);
                // Each loader is awaited synchronously through .Result, in this order.
                // Allocations, courses, class groups, classes and faculties are keyed by calendar
                // and date. Rooms, days, periods and teachers are keyed by the archive ID found
                // above.
                tdArchive.Allocations = TDArchiveData.GetTDArchiveAllocations(calendarId, date, userId).Result.ToList();
                tdArchive.Rooms = TDArchiveData.GetTDArchiveRooms(tdArchiveDb.ID, userId).Result!.ToList();
                tdArchive.Days = GetTDArchiveDays(tdArchiveDb.ID, userId).Result!.ToList();
                tdArchive.Periods = GetTDArchivePeriods(tdArchiveDb.ID, userId).Result!.ToList();
                tdArchive.Teachers = GetTDArchiveTeachers(tdArchiveDb.ID, userId).Result!.ToList();
                tdArchive.Courses = GetTDArchiveCourses(calendarId, date, userId).Result!.ToList();
                tdArchive.ClassGroups = GetTDArchiveClassGroups(calendarId, date, userId).Result!.ToList();
                tdArchive.Classes = GetTDArchiveClasses(calendarId, date, userId).Result!.ToList();
                // Faculties and faculty groups use ?. so a null result leaves the property null
                // rather than throwing.
                tdArchive.Faculties = GetTDArchiveFaculties(calendarId, date, userId).Result?.ToList();
                tdArchive.FacultyGroups = GetTDArchiveFacultyGroups(calendarId, date, userId).Result?.ToList();
                // Reloads the archive row by the ID just stored, so its end date and day count can
                // feed the range queries below.
                var dbTDArchive = context.Archive_TD.Where(a => a.ID == tdArchive.tdArchiveId).FirstOrDefault();
                try
                {
                    // The range runs from the archive's end date plus its NumberOfTDDays back to
                    // the end date. When the archive has no end date, or the range holds no
                    // archive, the dereferences throw and the catch sets NextTDSDate to null.
                    var next = TDArchiveData.GetTDArchivesForRange(calendarId, dbTDArchive!.EndDate!.Value.AddDays((double)dbTDArchive!.NumberOfTDDays), dbTDArchive!.EndDate!.Value)!.FirstOrDefault();
                    tdArchive.NextTDSDate = next!.StartDate;
                }
                catch
                {
                    tdArchive.NextTDSDate = null;
                }
                // Copied into a local so the query expressions below capture the requested date.
                var selectedDate = date;
                // The current timetable is the first archive in that range whose start date is on
                // or before the requested date; without an end date or such an archive, it is the
                // archive found above.
                var currentTD = dbTDArchive?.EndDate == null ? null : (from td in TDArchiveData.GetTDArchivesForRange(calendarId, dbTDArchive!.EndDate!.Value.AddDays((double)dbTDArchive!.NumberOfTDDays), dbTDArchive!.EndDate!.Value)
                                 where td.StartDate.Date <= selectedDate
                                 select td).FirstOrDefault();
                // Recomputes NextTDSDate, replacing the value set above, as the first archive in
                // the same range whose start day is after the requested date. No such archive, or
                // a missing end date, ends in the catch with null.
                try
                {
                    var next = (from td in TDArchiveData.GetTDArchivesForRange(calendarId, dbTDArchive!.EndDate!.Value.AddDays((double)dbTDArchive!.NumberOfTDDays), dbTDArchive!.EndDate!.Value)
                                where td.StartDate.Date > selectedDate
                                select td).FirstOrDefault();
                    tdArchive.NextTDSDate = next!.StartDate;
                }
                catch
                {
                    tdArchive.NextTDSDate = null;
                }

                // Falls back to the start date of the archive matched at the top when no current
                // archive was found in the range.
                tdArchive.CurrentTDSDate = currentTD == null ? tdArchiveDb.StartDate : currentTD.StartDate;
            }
            return tdArchive;
        }

        /// <summary>
        /// Expands a set of linked lessons into related lessons from the same archive and returns a
        /// flat array. Each result copies the cancellation reason of the linked lesson that
        /// produced it. No distinct step is applied, so one archive lesson can appear once for each
        /// linked lesson that reaches it.
        /// </summary>
        private static async Task<IEnumerable<Lesson>> GetTDArchiveLessons(int archiveId, int dayId, IEnumerable<Lesson> linkedLessons, bool forPeriod = false, bool forRollClass = false, bool forMrcg = false, bool includeMRCGs = false, bool includeComposite = false)
        {
            Lesson[] lessons;
            using (var context = new TDSContext())
            {
                // Only the columns used by the join are projected, and all lessons of the archive
                // are loaded into memory before the join runs.
                var lessonData = await context.Archive_Lesson.Where(a => a.ArchiveTDID == archiveId)
                    .Select(a => new { a.ID, a.TimeframeOrderNo, a.DayNumber, a.Period, a.RollClassCode, a.MRCGID, GroupRowID = a.ClassID, a.TeacherID })
                    .ToArrayAsync();
                // Each linked lesson is matched by TimetableID to an archive lesson a, and then
                // every archive lesson c is tested against a. c is kept when it is a itself. With
                // forPeriod alone, c is kept when it shares a's timeframe. With forRollClass, c is
                // kept when it shares a's roll class, and also a's timeframe if forPeriod is set.
                // With forMrcg, it must share both MRCGID and timeframe. With includeComposite, it
                // must share timeframe and teacher. For example, if linked lesson 5 sits at
                // timeframe 3 and only forPeriod is set, every lesson at timeframe 3 comes back
                // carrying lesson 5's cancellation reason.
                lessons = (from a in lessonData
                           join b in linkedLessons on a.ID equals b.TimetableID
                           from c in lessonData
                           where (a.ID == c.ID ||
                                  (forPeriod && !forRollClass && a.TimeframeOrderNo == c.TimeframeOrderNo) ||
                                  (forRollClass && a.RollClassCode == c.RollClassCode && (!forPeriod || a.TimeframeOrderNo == c.TimeframeOrderNo)) ||
                                  (forMrcg && a.MRCGID == c.MRCGID && a.TimeframeOrderNo == c.TimeframeOrderNo) ||
                                  (includeComposite && a.TimeframeOrderNo == c.TimeframeOrderNo && a.TeacherID == c.TeacherID))
                                 && (!(!includeMRCGs && c.MRCGID != 0) || !(forPeriod || forRollClass || forMrcg))
                           select new Lesson { ArchiveTDID = archiveId, TimetableID = c.ID, TimeframeOrderNo = c.TimeframeOrderNo, GroupRowID = c.GroupRowID, CancellationReasonID = b.CancellationReasonID }).ToArray();
            }

            return lessons;
        }


        /// <summary>
        /// Returns allocation rows for a calendar on a date, mapped to TDS_AllocationsArchive. Any
        /// exception is swallowed, so the caller gets whatever items were added before the failure,
        /// possibly none.
        /// </summary>
        public static async Task<IEnumerable<TDS_AllocationsArchive>> GetTDArchiveAllocations(int calendarId, DateTime date, int userId)
        {
            var items = new List<TDS_AllocationsArchive>();
            using (var context = new TDSContext())
            {
                try
                {
                    // Exact match on the allocation's calendar day first; the requested date is
                    // compared as passed.
                    var allocations = await context.Archive_Allocation.Where(a => a.CalendarID == calendarId && a.AllocationDate.Date == date).ToListAsync();
                    if (allocations == null || !allocations.Any())
                    {
                        // With no rows for that day, it falls back to the calendar's open-ended
                        // allocations, those with no EndDate.
                        allocations = await context.Archive_Allocation.Where(a => a.CalendarID == calendarId && a.EndDate == null).ToListAsync() ??
                          await context.Archive_Allocation.Where(a => a.CalendarID == calendarId).ToListAsync();
                    }

                    if (allocations is not null && allocations.Any())
                    {
                        foreach (var a in allocations)
                        {

                            var item = new TDS_AllocationsArchive()
                            {
                                allocationId = a.ID,
                                dayId = a.DayNo ?? (date - a.AllocationDate).Days,
                                schoolId = a.SchoolID,
                                calendarId = a.CalendarID,
                                teacherId = a.TeacherID,
                                roomId = a.RoomID,
                                date = a.AllocationDate.Date,
                                endDate = a.EndDate
                            };
                            items.Add(item);
                        }
                    }
                }
                catch { }
            }
            return items;
        }

        /// <summary>
        /// Returns class-group archive rows for the calendar and date, with the same exact-date
        /// then open-ended fallback as the allocations. Errors are swallowed into a possibly
        /// partial list.
        /// </summary>
        public static async Task<IEnumerable<TDS_ClassGroupsArchive>> GetTDArchiveClassGroups(int calendarId, DateTime date, int userId, int page = 0, int pageSize = 0)
        {
            var items = new List<TDS_ClassGroupsArchive>();
            using (var context = new TDSContext())
            {
                try
                {
                    var archiveGroups = await context.Archive_ClassGroup.Where(a => a.Calendar == calendarId && a.CalendarDate.Date == date).ToListAsync();
                    if (archiveGroups == null || !archiveGroups.Any())
                    {
                        archiveGroups = await context.Archive_ClassGroup.Where(a => a.Calendar == calendarId && a.EndDate == null).ToListAsync() ??
                          await context.Archive_ClassGroup.Where(a => a.Calendar == calendarId).ToListAsync();
                    }

                    // Paging is zero-based and runs in memory after the full load; page 2 with
                    // pageSize 10 yields items 20 to 29. A pageSize of 0 or less returns
                    // everything.
                    archiveGroups = pageSize > 0 ? archiveGroups.Skip(page * pageSize).Take(pageSize).ToList() : archiveGroups;
                    foreach (var a in archiveGroups)
                    {

                        var item = new TDS_ClassGroupsArchive()
                        {
                            allocationId = a.ID,
                            academicYearId = a.AcademicYearID,
                            groupByYear = a.GroupByYear,
                            dayId = a.LessonNumber ?? 0,
                            schoolId = a.School,
                            calendarId = a.Calendar,
                            classGroupId = a.ClassGroupID,
                            date = a.CalendarDate.Date,
                            endDate = a.EndDate
                        };
                        items.Add(item);
                    }
                }
                catch { }
            }
            return items;
        }

        /// <summary>
        /// Returns class archive rows for the calendar and date, using the same lookup, fallback,
        /// in-memory paging and swallowed errors as the class groups.
        /// </summary>
        public static async Task<IEnumerable<TDS_ClassesArchive>> GetTDArchiveClasses(int calendarId, DateTime date, int userId, int page = 0, int pageSize = 0)
        {
            var items = new List<TDS_ClassesArchive>();
            using (var context = new TDSContext())
            {
                try
                {
                    var archivedClasses = await context.Archive_Class.Where(a => a.Calendar == calendarId && a.CalendarDate.Date == date).ToListAsync();
                    if (archivedClasses == null || !archivedClasses.Any())
                    {
                        archivedClasses = await context.Archive_Class.Where(a => a.Calendar == calendarId && a.EndDate == null).ToListAsync() ??
                          await context.Archive_Class.Where(a => a.Calendar == calendarId).ToListAsync();
                    }
                    archivedClasses = pageSize > 0 ? archivedClasses.Skip(page * pageSize).Take(pageSize).ToList() : archivedClasses;
                    foreach (var a in archivedClasses)
                    {
                        var item = new TDS_ClassesArchive()
                        {
                            allocationId = a.ID,
                            academicYearId = a.AcademicYearID,
                            classTypeId = a.Type,
                            dayId = a.LessonNumber ?? 0,
                            schoolId = a.School,
                            calendarId = a.Calendar,
                            classId = a.ClassID,
                            date = a.CalendarDate.Date,
                            endDate = a.EndDate
                        };
                        items.Add(item);

                    }
                }
                catch { }
            }
            return items;
        }

        /// <summary>
        /// Returns course archive rows for the calendar and date, with the same
        /// date-then-open-ended lookup and in-memory paging. Exceptions leave a partial or empty
        /// list.
        /// </summary>
        public static async Task<IEnumerable<TDS_CoursesArchive>> GetTDArchiveCourses(int calendarId, DateTime date, int userId, int page = 0, int pageSize = 0)
        {
            var items = new List<TDS_CoursesArchive>();
            using (var context = new TDSContext())
            {
                try
                {
                    var archivedCourses = await context.Archive_Course.Where(a => a.Calendar == calendarId && a.CalendarDate.Date == date).ToListAsync();
                    if (archivedCourses == null || !archivedCourses.Any())
                    {
                        archivedCourses = await context.Archive_Course.Where(a => a.Calendar == calendarId && a.EndDate == null).ToListAsync() ??
                          await context.Archive_Course.Where(a => a.Calendar == calendarId).ToListAsync();
                    }
                    archivedCourses = pageSize > 0 ? archivedCourses.Skip(page * pageSize).Take(pageSize).ToList() : archivedCourses;
                    foreach (var a in archivedCourses)
                    {
                        var item = new TDS_CoursesArchive()
                        {
                            allocationId = a.ID,
                            academicYearId = a.AcademicYearID,
                            departmentId = a.DepartmentID,
                            dayId = a.LessonNumber ?? 0,
                            schoolId = a.School,
                            calendarId = a.Calendar,
                            courseId = a.CourseID,
                            date = a.CalendarDate.Date,
                            endDate = a.EndDate
                        };
                        items.Add(item);
                    }
                }
                catch { }
            }
            return items;
        }

        /// <summary>
        /// Returns faculty archive rows for the calendar. The date match is made on EffectiveFrom
        /// rather than a calendar date column, and dayId is always 0.
        /// </summary>
        public static async Task<IEnumerable<TDS_FacultiesArchive>> GetTDArchiveFaculties(int calendarId, DateTime date, int userId, int page = 0, int pageSize = 0)
        {
            var items = new List<TDS_FacultiesArchive>();
            using (var context = new TDSContext())
            {
                try
                {
                    // The fallback below applies only when no faculty becomes effective exactly on
                    // the requested day.
                    var archivedFaculties = await context.Archive_Faculty.Where(a => a.CalendarID == calendarId && a.EffectiveFrom.Date == date).ToListAsync();
                    if (archivedFaculties == null || !archivedFaculties.Any())
                    {
                        archivedFaculties = await context.Archive_Faculty.Where(a => a.CalendarID == calendarId && a.EndDate == null).ToListAsync() ??
                          await context.Archive_Faculty.Where(a => a.CalendarID == calendarId).ToListAsync();
                    }
                    archivedFaculties = pageSize > 0 ? archivedFaculties.Skip(page * pageSize).Take(pageSize).ToList() : archivedFaculties;
                    foreach (var a in archivedFaculties)
                    {
                        var item = new TDS_FacultiesArchive()
                        {
                            allocationId = a.ID,
                            dayId = 0,
                            schoolId = a.SchoolID,
                            calendarId = a.CalendarID,
                            facultyId = a.FacultyID,
                            date = a.EffectiveFrom.Date,
                            endDate = a.EndDate
                        };
                        items.Add(item);
                    }
                }
                catch { }
            }
            return items;
        }

        /// <summary>
        /// Returns faculty-group archive rows for the calendar and date, with the same fallback and
        /// paging pattern. Each item carries the group type and its LessonNumber as dayId, or 0
        /// when that is null.
        /// </summary>
        public static async Task<IEnumerable<TDS_FacultyGroupsArchive>> GetTDArchiveFacultyGroups(int calendarId, DateTime date, int userId, int page = 0, int pageSize = 0)
        {
            var items = new List<TDS_FacultyGroupsArchive>();
            using (var context = new TDSContext())
            {
                try
                {
                    var archivedFacultyGroups = await context.Archive_FacultyGroup.Where(a => a.CalendarID == calendarId && a.CalendarDate.Date == date).ToListAsync();
                    if (archivedFacultyGroups == null || !archivedFacultyGroups.Any())
                    {
                        archivedFacultyGroups = await context.Archive_FacultyGroup.Where(a => a.CalendarID == calendarId && a.EndDate == null).ToListAsync() ??
                          await context.Archive_FacultyGroup.Where(a => a.CalendarID == calendarId).ToListAsync();
                    }
                    archivedFacultyGroups = pageSize > 0 ? archivedFacultyGroups.Skip(page * pageSize).Take(pageSize).ToList() : archivedFacultyGroups;
                    foreach (var a in archivedFacultyGroups)
                    {
                        var item = new TDS_FacultyGroupsArchive()
                        {
                            allocationId = a.ID,
                            academicYearId = a.AcademicYearID,
                            dayId = a.LessonNumber ?? 0,
                            groupTypeId = a.FacultyGroupType,
                            schoolId = a.School,
                            calendarId = a.CalendarID,
                            facultyGroupId = a.FacultyGroupID,
                            date = a.CalendarDate.Date,
                            endDate = a.EndDate
                        };
                        items.Add(item);
                    }
                }
                catch { }
            }
            return items;
        }

        /// <summary>
        /// Lists the days of one archive, by archive ID, with their order numbers. No try block is
        /// used here, so database errors reach the caller.
        /// </summary>
        public static async Task<IEnumerable<TDS_DaysArchive>> GetTDArchiveDays(int archiveGroupId, int userId, int page = 0, int pageSize = 0)
        {
            var items = new List<TDS_DaysArchive>();
            using (var context = new TDSContext())
            {
                var archiveDays = context.Archive_Day.Where(a => a.ArchiveTDID == archiveGroupId);
                // Here paging is composed into the query, so Skip and Take run in the database;
                // the rows are then read synchronously by the foreach.
                archiveDays = pageSize > 0 ? archiveDays.Skip(page * pageSize).Take(pageSize) : archiveDays;
                foreach (var a in archiveDays)
                {
                    var item = new TDS_DaysArchive();
                    item.tdArchiveId = a.ArchiveTDID;
                    item.dayId = a.ID;
                    item.orderNo = a.OrderNo;
                    items.Add(item);

                }
            }
            return items;
        }

        /// <summary>
        /// Lists the timeframes of one archive as periods, with their IDs and order numbers, paged
        /// inside the query when pageSize is positive.
        /// </summary>
        public static async Task<IEnumerable<TDS_PeriodsArchive>> GetTDArchivePeriods(int archiveGroupId, int userId, int page = 0, int pageSize = 0)
        {
            var items = new List<TDS_PeriodsArchive>();
            using (var context = new TDSContext())
            {
                var archivePeriods = context.Archive_Timeframe.Where(a => a.ArchiveTdid == archiveGroupId);
                archivePeriods = pageSize > 0 ? archivePeriods.Skip(page * pageSize).Take(pageSize) : archivePeriods;
                foreach (var a in archivePeriods)
                {
                    var item = new TDS_PeriodsArchive();
                    item.tdArchiveId = a.ArchiveTdid;
                    item.periodId = a.ID;
                    item.orderNo = a.OrderNo;
                    items.Add(item);

                }
            }
            return items;
        }

        /// <summary>
        /// Returns faculty-teacher rows for the calendar and date. The queries stay composable
        /// until ToArrayAsync, and exceptions are not caught.
        /// </summary>
        public static async Task<IEnumerable<TDS_FacultyTeachersArchive>> GetTDArchiveFacultyTeachers(int calendarId, DateTime date, int userId, int page = 0, int pageSize = 0)
        {
            var items = new List<TDS_FacultyTeachersArchive>();
            using (var context = new TDSContext())
            {
                var archivedFacultyTeachers = context.Archive_FacultyTeacher.Where(a => a.CalendarID == calendarId && a.CalendarDate.Date == date);
                // Any() runs its own database query to decide whether the exact-date match is
                // empty before falling back to open-ended rows.
                if (!archivedFacultyTeachers.Any())
                {
                    archivedFacultyTeachers = context.Archive_FacultyTeacher.Where(a => a.CalendarID == calendarId && a.EndDate == null) ??
                      context.Archive_FacultyTeacher.Where(a => a.CalendarID == calendarId);
                }
                // Paging is added to whichever query was chosen, so it runs in the database; dayId
                // is always 0 in the mapped items.
                archivedFacultyTeachers = pageSize > 0 ? archivedFacultyTeachers.Skip(page * pageSize).Take(pageSize) : archivedFacultyTeachers;
                var c = await archivedFacultyTeachers.ToArrayAsync();
                foreach (var a in c)
                {
                    var item = new TDS_FacultyTeachersArchive()
                    {
                        allocationId = a.ID,
                        dayId = 0,
                        schoolId = a.SchoolID,
                        calendarId = a.CalendarID,
                        facultyTeacherId = a.FacultyMemberID,
                        date = a.CalendarDate.Date,
                        endDate = a.EndDate
                    };
                    items.Add(item);

                }
            }
            return items;
        }

        /// <summary>
        /// Overload keyed by a single ID with no date filtering. The ID is compared against the
        /// CalendarID column, and the rows are read synchronously with ToArray.
        /// </summary>
        public static async Task<IEnumerable<TDS_FacultyTeachersArchive>> GetTDArchiveFacultyTeachers(int tdArchiveId, int userId, int page = 0, int pageSize = 0)
        {
            var items = new List<TDS_FacultyTeachersArchive>();
            using (var context = new TDSContext())
            {
                var archivedFacultyTeachers = context.Archive_FacultyTeacher.Where(a => a.CalendarID == tdArchiveId);

                archivedFacultyTeachers = pageSize > 0 ? archivedFacultyTeachers.Skip(page * pageSize).Take(pageSize) : archivedFacultyTeachers;
                var c = archivedFacultyTeachers.ToArray();
                foreach (var a in c)
                {
                    var item = new TDS_FacultyTeachersArchive()
                    {
                        allocationId = a.ID,
                        dayId = 0,
                        schoolId = a.SchoolID,
                        calendarId = a.CalendarID,
                        facultyTeacherId = a.FacultyMemberID,
                        date = a.CalendarDate.Date,
                        endDate = a.EndDate
                    };
                    items.Add(item);

                }
            }
            return items;
        }

        /// <summary>
        /// Maps each archive ID of the calendar to its start date and nullable end date; Item2 is
        /// null for an open-ended archive. IDs are primary keys, so each row fills its own key.
        /// </summary>
        public static async Task<Dictionary<int, Tuple<DateTime, DateTime?>>> GetTdsForCalendar(int calendarId, int requestorId)
        {
            var frTDs = new Dictionary<int, Tuple<DateTime, DateTime?>>();

            using (var context = new TDSContext())
            {
                var TDs = await context.Archive_TD.Where(a => a.CalendarId == calendarId).ToArrayAsync();
                foreach (var a in TDs)
                {
                    frTDs[a.ID] = new Tuple<DateTime, DateTime?>(a.StartDate, a.EndDate);
                }
            }

            return frTDs;
        }

        /// <summary>
        /// Returns the stored NumberOfTDDays of the archive. First throws when no archive has that
        /// ID, so the starting value of days is either replaced or never returned.
        /// </summary>
        public static async Task<int> GetTDArchiveTeacherWorkingDays(int tdArchiveId, int userId)
        {
            int days = 69;
            using (var context = new TDSContext())
            {
                var dd = context.Archive_TD.Where(a => a.ID == tdArchiveId).First();
                days = dd.NumberOfTDDays;
            }
            return days;
        }

        public static async Task<bool> MetaTDArchive(int archiveGroupId, int order, int userId)
        {
            using (var context = new TDSContext())
            {
            }
            return true;
        }

        /// <summary>
        /// Lists the rooms attached to one archive, paged inside the query when pageSize is
        /// positive; dayId is always 0 because rooms are not tied to a day.
        /// </summary>
        public static async Task<IEnumerable<TDS_RoomsArchive>> GetTDArchiveRooms(int tdArchiveId, int userId, int page = 0, int pageSize = 0)
        {
            var items = new List<TDS_RoomsArchive>();
            using (var context = new TDSContext())
            {
                var archivedRooms = context.Archive_TDRoom.Where(a => a.ArchiveTDID == tdArchiveId);
                archivedRooms = pageSize > 0 ? archivedRooms.Skip(page * pageSize).Take(pageSize) : archivedRooms;
                foreach (var a in archivedRooms)
                {
                    var item = new TDS_RoomsArchive()
                    {
                        allocationId = a.ID,
                        dayId = 0,
                        schoolId = a.SchoolID,
                        tdArchiveId = a.ArchiveTDID,
                        roomId = a.RoomId
                    };
                    items.Add(item);
                }
            }
            return items;
        }
    }
}
