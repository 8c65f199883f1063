/*
 * Builds, for one calendar date, the list of activity days that belong to an organisation and are
 * either global or tied to a given school, each paired with its activity, timeframes, teachers and
 * students. The first two methods select the matching days first, then load timeframe, teacher and
 * student link rows for those day IDs in three bulk queries and stitch them together in memory.
 * The _Optimize method eager-loads every matching activity with all its days, filters by date in
 * memory and queries timeframes, teachers and students again for each day. The _OldSchema method
 * reads everything from eager-loaded navigations with no further queries. Each method opens its
 * own DataEntities context, disposed on return, and rethrows any exception to its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {

        /// <summary>
        /// Returns one StudentActivity for each pairing of a matching day with a group of its
        /// timeframes that share a TimeframeOrderNo. Because the timeframe groups drive the final
        /// join, a day with no timeframe rows produces no entry. A day whose timeframes carry order
        /// numbers 1 and 2 produces two entries with the same activity and day but different
        /// timeframe lists, and both carry the day's full teacher and student lists.
        /// </summary>
        public IEnumerable<StudentActivity> CalendarEventsWithTeachersTimeframesStudents(DateTime date,
            bool isArchive, string orgCode, string schoolCode)
        {
            // Returned empty when no day matches the date.
            var studentActivities = new List<StudentActivity>();

            try
            {
                using DataEntities dataEntities = new DataEntities();

                // Runs in the database and is materialised at once, so the ID list below and the
                // final matching loop reuse the same rows. An activity with several days on the
                // same date yields one row per such day.
                var data = (from p in dataEntities.CalendarActivities
                            join q in dataEntities.CalendarActivityDays on p.Id equals q.CalendarActivityID
                            where q.Date.Equals(date)
                            where p.OrgCode.Equals(orgCode) &&
                            (p.IsGlobal || p.SchoolCode.Equals(schoolCode))
                            select new { p, q }).ToList();

                // These IDs limit the three link queries below to the days already selected; with
                // no matching day the list is empty and every later query returns nothing.
                var dayIDs = data.Select(p => p.q.Id).ToList();

                // Each day-to-timeframe link is joined to its archived timeframe; the query is
                // deferred until listed on the next line.
                var resTimeframes = from q in dataEntities.CalendarActivityDayTimeframes
                                    join o in dataEntities.ArchiveTimeframes on q.TimeframeID equals o.ID
                                    where dayIDs.Contains(q.CalendarActivityDayID)
                                    select new { q, o };

                var resTimeframesList = resTimeframes.ToList();

                // Grouping on both day ID and TimeframeOrderNo gives one TimeframeDetailModel per
                // order number per day, not one per day, each holding copies of Order, StartTime
                // and EndTime only. The Select is lazy over the in-memory list and runs when the
                // group join below is enumerated.
                var queryTimeframes = resTimeframesList
                    .GroupBy(p => new { p.q.CalendarActivityDayID, p.q.TimeframeOrderNo })
                    .Select(r => new TimeframeDetailModel
                    {
                        OrderNo = r.Key.TimeframeOrderNo,
                        Timeframes = r.Key.CalendarActivityDayID != null ?
                                r.Select(p => new Archive_Timeframe { Order = p.o.Order, StartTime = p.o.StartTime, EndTime = p.o.EndTime }).ToList() :
                                (List<Archive_Timeframe>)Enumerable.Empty<Archive_Timeframe>(),
                        CalendarActivityDayID = r.Key.CalendarActivityDayID
                    });

                // The inner join on teacher code drops any link whose code has no teacher record.
                var resTeacherDetail = from q in dataEntities.CalendarActivityDayTeachers
                                       join o in dataEntities.UserDetailTeachers on q.TeacherCode equals o.Code
                                       where dayIDs.Contains(q.CalendarActivityDayID)
                                       select new { q, o };

                var resTeacherDetailList = resTeacherDetail.ToList();

                // One TeacherActivity per day, holding copies of five fields of each of that day's
                // teachers.
                var queryTeachers = resTeacherDetailList
                    .GroupBy(p => p.q.CalendarActivityDayID)
                    .Select(r => new TeacherActivity
                    {
                        CalendarActivityDayID = r.Key,
                        Teachers = r.Key != null ?
                                r.Select(p => new UserDetailTeacher
                                {
                                    Code = p.o.Code,
                                    FirstName = p.o.FirstName,
                                    LastName = p.o.LastName,
                                    PrimaryEmail = p.o.PrimaryEmail,
                                    SchoolCode = p.o.SchoolCode
                                }).ToList() :
                                (List<UserDetailTeacher>)Enumerable.Empty<UserDetailTeacher>()
                    });

                // Student links are matched to archived students by code; unmatched codes are
                // dropped by the inner join.
                var resStudents = from q in dataEntities.CalendarActivityDayStudents
                                  join c in dataEntities.ArchiveStudents on q.StudentCode equals c.Code
                                  where dayIDs.Contains(q.CalendarActivityDayID)
                                  select new { q, c };

                var resStudentsList = resStudents.ToList();

                // StudentActivity here only carries a per-day Students list keyed by
                // CalendarActivityDayID; the objects returned to the caller are built in the loop
                // below.
                var queryStudents = resStudentsList
                    .GroupBy(p => p.q.CalendarActivityDayID)
                    .Select(r => new StudentActivity
                    {
                        CalendarActivityDayID = r.Key,
                        Students = r.Key != null ?
                                r.Select(p => new Archive_Student
                                {
                                    Code = p.c.Code,
                                    Birthday = p.c.Birthday,
                                    CalendarID = p.c.CalendarID,
                                    Number = p.c.Number,
                                    OrganisationCode = p.c.OrganisationCode,
                                    SchoolCode = p.c.SchoolCode,
                                    StateId = p.c.StateId,
                                    YearLevel = p.c.YearLevel,
                                    YearSequence = p.c.YearSequence
                                }).ToList() :
                                (List<Archive_Student>)Enumerable.Empty<Archive_Student>()
                    });

                // The two group joins attach to each timeframe group the teacher groups and
                // student groups with the same day ID. DefaultIfEmpty turns a day with no teachers
                // or no students into a sequence holding one null instead of an empty one, which
                // is why the builder filters out nulls before flattening.
                var queryTeacherStudents = queryTimeframes.GroupJoin(queryTeachers, p => p.CalendarActivityDayID, s => s.CalendarActivityDayID,
                       (p, s) => new { Timeframes = p, TeacherStudent = s.DefaultIfEmpty() })
                           .GroupJoin(queryStudents, p => p.Timeframes.CalendarActivityDayID, s => s.CalendarActivityDayID, (p, t) => new { ts = p, Student = t.DefaultIfEmpty() });

                // For each timeframe group, only the selected row whose day ID matches builds a
                // result, so the work grows with the number of groups times the number of rows.
                foreach (var s in queryTeacherStudents)
                {
                    foreach (var d in data)
                    {
                        if (d.q.Id != s.ts.Timeframes.CalendarActivityDayID)
                            continue;

                        var calDayww = d.q;
                        var calw = d.p;

                        // Timeframes are sorted by Order here because grouping keeps the order
                        // rows came back in; teachers and students are flattened from the matched
                        // groups, leaving empty lists when the day had none.
                        StudentActivity studentActivity = new StudentActivity()
                        {
                            Activity = calw,
                            ActivityDay = calDayww,
                            Timeframes = s.ts.Timeframes.Timeframes != null ? s.ts.Timeframes.Timeframes.OrderBy(o => o.Order).ToList() : new List<Archive_Timeframe>(),
                            Teachers = s.ts.TeacherStudent != null ? s.ts.TeacherStudent.Where(t => t != null).SelectMany(t => t.Teachers).ToList() : new List<UserDetailTeacher>(),
                            Students = s.Student != null ? s.Student.Where(t => t != null).SelectMany(t => t.Students).ToList() : new List<Archive_Student>()
                        };

                        studentActivities.Add(studentActivity);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return studentActivities;
        }

        /// <summary>
        /// Produces the same result shape, including the split by timeframe order number, as the
        /// overload without importDate; it uses method syntax, materialises each joined link query
        /// directly and raises the command timeout.
        /// </summary>
        public IEnumerable<StudentActivity> CalendarEventsWithTeachersTimeframesStudents(DateTime date,
            bool isArchive, DateTime importDate, string orgCode, string schoolCode)
        {
            var studentActivities = new List<StudentActivity>();

            try
            {
                using DataEntities dataEntities = new DataEntities();

                // Sets the timeout for every command on this context to 600 seconds, covering the
                // four queries below.
                dataEntities.Database.SetCommandTimeout(600);

                // The join, date filter and organisation and school filter are translated into one
                // SQL query that ToList executes; the Select(p => p) passes each row through as
                // is.
                var selectedData = dataEntities.CalendarActivities
                    .Join(dataEntities.CalendarActivityDays, p => p.Id, q => q.CalendarActivityID, (p, q) => new { p, q })
                    .Where(q => q.q.Date.Equals(date))
                    .Where(p => p.p.OrgCode.Equals(orgCode) && (p.p.IsGlobal || p.p.SchoolCode.Equals(schoolCode)))
                    .Select(p => p)
                    .ToList();

                // As before, these IDs bound each link query below.
                var dayIDs = selectedData.Select(p => p.q.Id).ToList();


                // The Contains test against the local ID list is translated into SQL, so only
                // links of the selected days leave the database.
                var resTimeframes = dataEntities.CalendarActivityDayTimeframes
                                    .Join(dataEntities.ArchiveTimeframes, q => q.TimeframeID, o => o.ID, (q, o) => new { q, o })
                                    .Where(p => dayIDs.Contains(p.q.CalendarActivityDayID))
                                    .ToList();

                // One model per pair of day and TimeframeOrderNo, as in the first method.
                var queryTimeframes = resTimeframes
                    .GroupBy(p => new { p.q.CalendarActivityDayID, p.q.TimeframeOrderNo })
                    .Select(r => new TimeframeDetailModel
                    {
                        OrderNo = r.Key.TimeframeOrderNo,
                        Timeframes = r.Key.CalendarActivityDayID != null ?
                                r.Select(p => new Archive_Timeframe { Order = p.o.Order, StartTime = p.o.StartTime, EndTime = p.o.EndTime }).ToList() :
                                (List<Archive_Timeframe>)Enumerable.Empty<Archive_Timeframe>(),
                        CalendarActivityDayID = r.Key.CalendarActivityDayID
                    });

                // Inner join on teacher code, filtered to the selected days in the database.
                var resTeacherDetail = dataEntities.CalendarActivityDayTeachers
                                       .Join(dataEntities.UserDetailTeachers, q => q.TeacherCode, o => o.Code, (q, o) => new { q, o })
                                       .Where(q => dayIDs.Contains(q.q.CalendarActivityDayID))
                                       .ToList();

                // Groups teachers per day and copies the same five fields as the first method.
                var queryTeachers = resTeacherDetail
                    .GroupBy(p => p.q.CalendarActivityDayID)
                    .Select(r => new TeacherActivity
                    {
                        CalendarActivityDayID = r.Key,
                        Teachers = r.Key != null ?
                                r.Select(p => new UserDetailTeacher
                                {
                                    Code = p.o.Code,
                                    FirstName = p.o.FirstName,
                                    LastName = p.o.LastName,
                                    PrimaryEmail = p.o.PrimaryEmail,
                                    SchoolCode = p.o.SchoolCode
                                }).ToList() :
                                (List<UserDetailTeacher>)Enumerable.Empty<UserDetailTeacher>()
                    });

                // Inner join on student code, filtered to the selected days in the database.
                var resStudents = dataEntities.CalendarActivityDayStudents
                                  .Join(dataEntities.ArchiveStudents, q => q.StudentCode, c => c.Code, (q, c) => new { q, c })
                                  .Where(q => dayIDs.Contains(q.q.CalendarActivityDayID))
                                  .ToList();


                // Per-day carrier of copied student fields, consumed by the group join below.
                var queryStudents = resStudents
                    .GroupBy(p => p.q.CalendarActivityDayID)
                    .Select(r => new StudentActivity
                    {
                        CalendarActivityDayID = r.Key,
                        Students = r.Key != null ?
                                r.Select(p => new Archive_Student
                                {
                                    Code = p.c.Code,
                                    Birthday = p.c.Birthday,
                                    CalendarID = p.c.CalendarID,
                                    Number = p.c.Number,
                                    OrganisationCode = p.c.OrganisationCode,
                                    SchoolCode = p.c.SchoolCode,
                                    StateId = p.c.StateId,
                                    YearLevel = p.c.YearLevel,
                                    YearSequence = p.c.YearSequence
                                }).ToList() :
                                (List<Archive_Student>)Enumerable.Empty<Archive_Student>()
                    });

                // Same two-step group join; a day without teachers or students again yields a
                // single null element that the builder filters out.
                var queryTeacherStudents = queryTimeframes.GroupJoin(queryTeachers, p => p.CalendarActivityDayID, s => s.CalendarActivityDayID,
                       (p, s) => new { Timeframes = p, TeacherStudent = s.DefaultIfEmpty() })
                           .GroupJoin(queryStudents, p => p.Timeframes.CalendarActivityDayID, s => s.CalendarActivityDayID, (p, t) => new { ts = p, Student = t.DefaultIfEmpty() });

                // Each timeframe group is matched to its selected day row by ID, as in the first
                // method.
                foreach (var s in queryTeacherStudents)
                {
                    foreach (var d in selectedData)
                    {
                        if (d.q.Id != s.ts.Timeframes.CalendarActivityDayID)
                            continue;

                        var calDayww = d.q;
                        var calw = d.p;

                        // Timeframes are sorted by Order; teachers and students are flattened from
                        // the matched groups.
                        StudentActivity studentActivity = new StudentActivity()
                        {
                            Activity = calw,
                            ActivityDay = calDayww,
                            Timeframes = s.ts.Timeframes.Timeframes != null ? s.ts.Timeframes.Timeframes.OrderBy(o => o.Order).ToList() : new List<Archive_Timeframe>(),
                            Teachers = s.ts.TeacherStudent != null ? s.ts.TeacherStudent.Where(t => t != null).SelectMany(t => t.Teachers).ToList() : new List<UserDetailTeacher>(),
                            Students = s.Student != null ? s.Student.Where(t => t != null).SelectMany(t => t.Students).ToList() : new List<Archive_Student>()
                        };

                        studentActivities.Add(studentActivity);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return studentActivities;
        }

        /// <summary>
        /// Builds one entry for each matching day, with no grouping by order number. It eager-loads
        /// every activity of the organisation that is global or tied to the school, with all its
        /// days and their link rows, filters days by date in memory, then issues three further
        /// queries per matching day for timeframes, teachers and students.
        /// </summary>
        public IEnumerable<StudentActivity> CalendarEventsWithTeachersTimeframesStudents_Optimize(DateTime date,
            bool isArchive, DateTime importDate, string orgCode, string schoolCode)
        {
            var studentActivities = new List<StudentActivity>();

            try
            {
                using DataEntities dataEntities = new DataEntities();

                // The raised timeout covers both the large eager-loading query and the three
                // queries issued per day.
                dataEntities.Database.SetCommandTimeout(600);

                // The date is not part of this query, so days on every date of each matching
                // activity are loaded, together with their links and linked records. Include on
                // CalendarActivityDays is repeated because each ThenInclude chain can follow only
                // one path. The query runs when the foreach starts enumerating it.
                var queryCalendarActivities = dataEntities.CalendarActivities
                    .Where(p => p.OrgCode.Equals(orgCode) && (p.IsGlobal || p.SchoolCode.Equals(schoolCode)))
                    .Include(nav => nav.CalendarActivityDays)
                    .ThenInclude(p => p.DayTimeframes)
                    .ThenInclude(q => q.ArchiveTimeframe)
                    .Include(nav => nav.CalendarActivityDays)
                    .ThenInclude(p => p.DayTeachers)
                    .ThenInclude(q => q.TeacherDetail)
                    .Include(nav => nav.CalendarActivityDays)
                    .ThenInclude(p => p.DayStudents)
                    .ThenInclude(q => q.ArchiveStudent);

                foreach (var obj in queryCalendarActivities)
                {
                    // The date filter runs in memory; an activity with no day on that date adds
                    // nothing.
                    var calDays = obj.CalendarActivityDays.Where(r => r.Date.Equals(date)).ToList();

                    if (calDays.Count > 0)
                    {
                        foreach (var calDayUntracked in calDays)
                        {
                            // These IDs select the timeframes linked to this day through the
                            // TimeframeID on the day row.
                            var timeframeIDs = calDayUntracked.DayTimeframes.Select(r => r.TimeframeID).ToList();

                            // Because the lookup tests ID membership, a timeframe linked twice to
                            // the same day comes back once, and the list is not sorted by Order as
                            // it is in the other methods.
                            var queryTimeframe = dataEntities.ArchiveTimeframes
                                .Where(r => timeframeIDs.Contains(r.ID));

                            var teacherCodes = calDayUntracked.DayTeachers.Select(r => r.TeacherCode).ToList();

                            // Returns full teacher entities matched by code rather than copies of
                            // selected fields; if two teacher rows share a code, both are
                            // included.
                            var queryTeacher = dataEntities.UserDetailTeachers
                                .Where(r => teacherCodes.Contains(r.Code));

                            var calDayStudentCodes = calDayUntracked.DayStudents.Select(r => r.StudentCode).ToList();

                            // Full archive student records matched by code; a code with no archive
                            // record adds nothing.
                            var queryStudent = dataEntities.ArchiveStudents
                                .Where(r => calDayStudentCodes.Contains(r.Code));

                            // Each of the three ToList calls sends a query, so a date with N
                            // matching days costs 3N queries after the initial load.
                            StudentActivity studentActivity = new StudentActivity()
                            {
                                Activity = obj,
                                ActivityDay = calDayUntracked,
                                Timeframes = queryTimeframe.ToList(),
                                Teachers = queryTeacher.ToList(),
                                Students = queryStudent.ToList()
                            };

                            studentActivities.Add(studentActivity);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return studentActivities;
        }

        /// <summary>
        /// Builds one entry for each matching day entirely from eager-loaded navigations, with no
        /// further queries and the default command timeout. Timeframes are sorted by Order,
        /// teachers are copied field by field, and students carry only their code, because student
        /// records are never loaded.
        /// </summary>
        public IEnumerable<StudentActivity> CalendarEventsWithTeachersTimeframesStudents_OldSchema(DateTime date,
            bool isArchive, DateTime importDate, string orgCode, string schoolCode)
        {
            var studentActivities = new List<StudentActivity>();

            try
            {
                using DataEntities dataEntities = new DataEntities();

                // Unlike the _Optimize method, the student path stops at the link rows, so no
                // archive student data is read.
                var queryCalendarActivities = dataEntities.CalendarActivities
                    .Where(p => p.OrgCode.Equals(orgCode) && (p.IsGlobal || p.SchoolCode.Equals(schoolCode)))
                    .Include(nav => nav.CalendarActivityDays)
                    .ThenInclude(p => p.DayTimeframes)
                    .ThenInclude(q => q.ArchiveTimeframe)
                    .Include(nav => nav.CalendarActivityDays)
                    .ThenInclude(p => p.DayTeachers)
                    .ThenInclude(q => q.TeacherDetail)
                    .Include(nav => nav.CalendarActivityDays)
                    .ThenInclude(p => p.DayStudents);

                foreach (var calIteration in queryCalendarActivities)
                {
                    // Days are filtered by date in memory after the load.
                    var calDays = calIteration.CalendarActivityDays.Where(r => r.Date.Equals(date)).ToList();

                    if (calDays.Count > 0)
                    {
                        foreach (var calDay in calDays)
                        {
                            // Each timeframe comes from one link's navigation, so the list has one
                            // entry per link, duplicates included; each Archive_Student holds only
                            // StudentCode, with every other field left at its default.
                            StudentActivity studentActivity = new StudentActivity()
                            {
                                Activity = calIteration,
                                ActivityDay = calDay,
                                Timeframes = calDay.DayTimeframes.Select(q => q.ArchiveTimeframe).OrderBy(o => o.Order).ToList(),
                                Teachers = calDay.DayTeachers.Select(q => new UserDetailTeacher { Code = q.TeacherDetail.Code, 
                                    FirstName = q.TeacherDetail.FirstName, LastName = q.TeacherDetail.LastName, PrimaryEmail = q.TeacherDetail.PrimaryEmail, 
                                    SchoolCode = q.TeacherDetail.SchoolCode}).ToList(),
                                Students = calDay.DayStudents.Select(s => new Archive_Student { Code = s.StudentCode }).ToList()
                            };

                            studentActivities.Add(studentActivity);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return studentActivities;
        }
    }
}
