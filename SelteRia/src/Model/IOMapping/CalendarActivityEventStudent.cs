/*
 * Flattens calendar activity data into one row per activity day and student, with NoPeriods
 * counting that day's timeframes. Each Map overload inner-joins days, timeframes, students and a
 * student archive, so a student whose code has no archive entry, or a day with no timeframes,
 * yields no row. The overloads taking a date-keyed dictionary pick an archive collection per day
 * through LookupKey, while the others use one archive for every day. The overload over many
 * activities with a dictionary calls the single-day overload once for each activity day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping
{
    public class CalendarActivityEventStudent
    {
        public Guid ID { get; set; }
        public DateTime Date { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string StudentName { get; set; }
        public string StudentCode { get; set; }
        public string RollClassCode { get; set; }
        /// <summary>
        /// Count of the grouped timeframes, so it is at least 1 for any returned row.
        /// </summary>
        public int NoPeriods { get; set; }
        /// <summary>
        /// Rows are built by chained inner joins, and ToArray materializes them once, so each row's
        /// ID, a fresh Guid, stays fixed for this result. RollClassCode is always left empty.
        /// </summary>
        public static IEnumerable<CalendarActivityEventStudent> Map(IEnumerable<DO_CalendarActivity> activities, IEnumerable<DO_CalendarActivityDay> days, IEnumerable<DO_CalendarActivityTimeframe> timeframes, IEnumerable<DO_CalendarActivityStudent> students, IEnumerable<TDS_StudentsArchive> studentsArchive)
        {
            return activities
                .Join(days, a => a.Id, b => b.CalendarActivityID, (a, b) => new { a, b })
                .Join(timeframes, a => a.b.Id, c => c.CalendarActivityDayID, (a, c) => new { a, c })
                .Join(students, a => a.a.b.Id, d => d.CalendarActivityDayID, (a, d) => new { a, d })
                .Join(studentsArchive, a => a.d.StudentCode, e => e.Code, (a, e) => new { a, e })
                .GroupBy(a => new { Activity = a.a.a.a.a, Day = a.a.a.a.b, Student = a.a.d, Details = a.e }, a => a.a.a.c)
                .Select(e => new CalendarActivityEventStudent
                {
                    ID = Guid.NewGuid(),
                    Date = e.Key.Day.Date,
                    Code = e.Key.Activity.Code,
                    Name = e.Key.Activity.Name,
                    StudentName = e.Key.Details.FirstName + " " + e.Key.Details.FamilyName,
                    StudentCode = e.Key.Student.StudentCode,
                    RollClassCode = "",
                    NoPeriods = e.Count()
                }).ToArray();
        }

        public static IEnumerable<CalendarActivityEventStudent> Map(DO_CalendarActivity activity, DO_CalendarActivityDay day, IEnumerable<DO_CalendarActivityTimeframe> timeframes, IEnumerable<DO_CalendarActivityStudent> students, Dictionary<DateTime, IEnumerable<TDS_StudentsArchive>> studentsArchiveCollections)
        {
            // The key is taken from the dictionary's own keys, so the indexer finds it.
            IEnumerable<TDS_StudentsArchive> studentsArchive = studentsArchiveCollections[LookupKey(studentsArchiveCollections.Keys.ToArray(), day.Date)];
            // The timeframe key is the constant day.Id, so every timeframe pairs with every
            // student of this day regardless of which day the timeframe belongs to.
            return timeframes.Join(students, c => day.Id, d => d.CalendarActivityDayID, (c, d) => new { c, d })
                .Join(studentsArchive, a => a.d.StudentCode, e => e.Code, (a, e) => new { a, e })
                .Where(a => a.a.c.CalendarActivityDayID.Equals(day.Id))
                .GroupBy(a => new { Day = day, Student = a.a.d, Details = a.e })
                .Select(e => new CalendarActivityEventStudent
                {
                    ID = Guid.NewGuid(),
                    Date = e.Key.Day.Date,
                    Code = activity.Code,
                    Name = activity.Name,
                    StudentName = e.Key.Details.FirstName + " " + e.Key.Details.FamilyName,
                    StudentCode = e.Key.Student.StudentCode,
                    RollClassCode = "",
                    NoPeriods = e.Count()
                }).ToArray();
        }
        /// <summary>
        /// Uses one archive for every day. Rows from days of other activities are joined first and
        /// only dropped by the Where after the joins.
        /// </summary>
        public static IEnumerable<CalendarActivityEventStudent> Map(DO_CalendarActivity activity, IEnumerable<DO_CalendarActivityDay> days, IEnumerable<DO_CalendarActivityTimeframe> timeframes, IEnumerable<DO_CalendarActivityStudent> students, IEnumerable<TDS_StudentsArchive> studentsArchive)
        {
            return days.Join(timeframes, b => b.Id, c => c.CalendarActivityDayID, (b, c) => new { b, c })
                .Join(students, a => a.b.Id, d => d.CalendarActivityDayID, (a, d) => new { a, d })
                .Join(studentsArchive, a => a.d.StudentCode, e => e.Code, (a, e) => new { a, e })
                .Where(a => a.a.a.b.CalendarActivityID.Equals(activity.Id))
                .GroupBy(a => new { Day = a.a.a.b, Student = a.a.d, Details = a.e })
                .Select(e => new CalendarActivityEventStudent
                {
                    ID = Guid.NewGuid(),
                    Date = e.Key.Day.Date,
                    Code = activity.Code,
                    Name = activity.Name,
                    StudentName = e.Key.Details.FirstName + " " + e.Key.Details.FamilyName,
                    StudentCode = e.Key.Student.StudentCode,
                    RollClassCode = "",
                    NoPeriods = e.Count()
                }).ToArray();
        }
        /// <summary>
        /// Result order follows activities, then each activity's days in input order. Each day may
        /// use a different archive collection, chosen from its own date.
        /// </summary>
        public static IEnumerable<CalendarActivityEventStudent> Map(IEnumerable<DO_CalendarActivity> activities, IEnumerable<DO_CalendarActivityDay> days, IEnumerable<DO_CalendarActivityTimeframe> timeframes, IEnumerable<DO_CalendarActivityStudent> students, Dictionary<DateTime, IEnumerable<TDS_StudentsArchive>> studentsArchiveCollections)
        {
            List<CalendarActivityEventStudent> calendarActivityEventStudents = new List<CalendarActivityEventStudent>();
            foreach (DO_CalendarActivity activity in activities)
            {
                IEnumerable<DO_CalendarActivityDay> day_s = days.Where(a => a.CalendarActivityID.Equals(activity.Id));
                foreach(DO_CalendarActivityDay day in day_s)
                {
                    calendarActivityEventStudents.AddRange(Map(activity, day, timeframes, students, studentsArchiveCollections));
                }
            }
            return calendarActivityEventStudents;
        }
        /// <summary>
        /// Returns the latest key that is on or before startDate. If none is, it falls back to the
        /// earliest key. An
        /// empty keys array makes Min throw InvalidOperationException.
        /// </summary>
        private static DateTime LookupKey(DateTime[] keys, DateTime startDate)
        {
            // Example: with keys on the 1st and the 20th of a month, a day on the 10th picks the
            // 1st. A day before the 1st finds none and falls back to the earliest key.
            DateTime key = keys.Where(a => a <= startDate).OrderByDescending(a => a).FirstOrDefault();
            if(key == default(DateTime))
                key = keys.Min();
            return key;
        }
    }
}
