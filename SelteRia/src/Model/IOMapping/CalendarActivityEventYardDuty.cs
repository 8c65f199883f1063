/*
 * Flattens calendar activity yard duty data into one CalendarActivityEventYardDuty row per
 * activity day, yard duty session, teacher and room link, using archived timetable data to number
 * days and periods. Each Map overload first gives the archive days 1-based positions and ranks
 * periods within each archive day. It then links yard duty sessions to periods by period code.
 * Activity days reach archive days through the timetable day with the same date, and timeframes
 * reach yard duty sessions through the archived timeframe order. Teachers are inner-joined per
 * day, while room links and rooms are left-joined, so an event still appears without a room. The
 * overloads taking dated dictionaries pick the archive sets for each day's date through LookupKey,
 * and the batch overload loops over activities and days, calling the single-day one.
 */
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SelteRia.Model.IOMapping
{
    /// <summary>
    /// Flat event record for one teacher on one yard duty session of one activity day. Every
    /// instance is built by Map, which gives it a fresh Guid and fills the columns that have no
    /// source with zero, false or empty strings.
    /// </summary>
    public class CalendarActivityEventYardDuty
    {
        /// <summary>
        /// Generated with Guid.NewGuid for each row. Map materializes its result with ToArray, so
        /// the IDs do not change when the returned sequence is enumerated again.
        /// </summary>
        public Guid ID { get; set; }
        /// <summary>
        /// Taken from the activity day row, which must equal a timetable day key exactly, time part
        /// included, or the day yields no rows.
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// Name and Code are copied from the activity that owns the day.
        /// </summary>
        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// 1-based position of the matching archive day in the archive day list, e.g. the third
        /// entry gives 3.
        /// </summary>
        public int DayNo { get; set; }
        /// <summary>
        /// 1-based rank of the yard duty's period among the periods of the same archive day,
        /// ordered by PeriodNo; it is not the stored PeriodNo itself.
        /// </summary>
        public int PeriodNo { get; set; }
        /// <summary>
        /// SessionNo and Precedes are copied unchanged from the archived yard duty session.
        /// </summary>
        public int SessionNo { get; set; }
        public bool Precedes { get; set; }
        /// <summary>
        /// Yard duty session load times ten, cast to int; if the source load is fractional, the
        /// cast truncates toward zero, e.g. 1.25 gives 12.
        /// </summary>
        public int Load { get; set; }
        /// <summary>
        /// Map always sets this to 0. It also always sets InLieu to 0 and Repeated to false.
        /// </summary>
        public int Count { get; set; }
        public string TeacherCode { get; set; }
        /// <summary>
        /// Room code from a room row found through the teacher's room link for that day, or an
        /// empty string when no link or no room matches.
        /// </summary>
        public string RoomCode { get; set; }
        /// <summary>
        /// Map always leaves RollClassCode and Note as empty strings.
        /// </summary>
        public string RollClassCode { get; set; }
        public string Note { get; set; }
        public int InLieu { get; set; }
        /// <summary>
        /// For an additional teacher, this is the first run of digits in TeacherCode as an int,
        /// e.g. AT12B3 gives 12, or 0 when the code has no digits. For other teachers it is 0. A
        /// digit run beyond int range makes int.Parse throw.
        /// </summary>
        public int AddTeacherNo { get; set; }
        public bool Repeated { get; set; }

        /// <summary>
        /// Maps many activities against one archive set, so every day is numbered with the same
        /// archive days, periods and sessions whatever its date. Activities without days, days
        /// without a timetable or archive day match, timeframes without a yard duty session and
        /// days without teachers give no rows, because those steps are inner joins.
        /// </summary>
        public static IEnumerable<CalendarActivityEventYardDuty> Map(
            IEnumerable<DO_CalendarActivity> activities,
            IEnumerable<DO_CalendarActivityDay> days,
            IEnumerable<DO_CalendarActivityTimeframe> timeframes,
            IEnumerable<DO_CalendarActivityTeacher> teachers,
            IEnumerable<DO_CalendarActivityTeacherRoomLink> teacherRoomLinks,
            IEnumerable<DO_CalendarActivityRoom> rooms,
            IEnumerable<TDS_DaysArchive> archiveDays,
            IEnumerable<TimeframeArchive> archiveTimeframes,
            IEnumerable<TDS_PeriodsArchive> archivePeriods,
            IEnumerable<TDS_YardDutySessionsArchive> archiveYardDuties,
            Dictionary<DateTime, ArchiveDay> timetableDays)
        {
            // Materialized so IndexOf can number the entries. IndexOf returns the first equal
            // element, so DayNo is the list position plus one; e.g. codes listed Mon, Tue, Wed
            // give Tue the number 2.
            var dayData = archiveDays.ToList();
            // If a code is listed twice, every timetable day with that code matches both entries,
            // giving duplicate rows with different DayNo values.
            var archiveDayData = dayData
                .Select(a => new { Code = a.Code, No = dayData.IndexOf(a) + 1 });

            // Ranks each period within its DayID by PeriodNo, e.g. periods numbered 2, 5 and 9 on
            // one day get No 1, 2 and 3. The inner query enumerates archivePeriods again for each
            // period, and IndexOf finds the element only if that enumeration yields an equal
            // element; otherwise No is 0.
            var archivePeriodData = archivePeriods
                .Select(a => new
                {
                    ID = a.ID,
                    Code = a.Code,
                    Load = a.Load,
                    No = archivePeriods.Where(b => b.DayID == a.DayID).OrderBy(b => b.PeriodNo).ToList().IndexOf(a) + 1
                });

            // Snapshot of the yard duty sessions, read each time the lazy yardDutyData join below
            // is enumerated.
            var periodData = archiveYardDuties.ToList();

            // Pairs each yard duty session with the archive periods that share its period code and
            // carries the period's rank as PeriodNo. A code matching periods on several archive
            // days yields one entry per match, and a session matching no period is dropped.
            var yardDutyData = periodData.Join(archivePeriodData, a => a.PeriodCode, b => b.Code,
                (a, b) => new
                {
                    ID = a.ID,
                    Code = a.Code,
                    Load = a.Load,
                    SessionNo = a.SessionNo,
                    Precedes = a.Precedes,
                    PeriodNo = b.No
                });

            // The activity joins its days, each day getting DayNo through its timetable day code.
            // Yard duty periods come via timeframe order, archived timeframe and session id, then
            // that day's teachers. Room links are left-joined by teacher code, then rooms by day
            // id and link room code. Rows multiply: two periods and three teachers on one day give
            // six rows. Each of a teacher's room links yields its own row. Without a link, the
            // room key uses an empty code, so only a room with an empty code on that day matches.
            return activities
                .Join(
                    days
                    .Join(timetableDays, a => a.Date, b => b.Key, (a, b) => new { Day = a, TimetableDay = b })
                    .Join(archiveDayData, a => a.TimetableDay.Value.Code, b => b.Code, (a, b) => new { DayData = a, b.No })
                    .Select(a => new { a.DayData.Day.CalendarActivityID, a.DayData.Day.Id, a.DayData.Day.Date, DayNo = a.No }),
                    a => a.Id, b => b.CalendarActivityID,
                    (a, b) => new { Activity = a, Day = b })
                .Join(timeframes
                    .Join(archiveTimeframes, a => a.TimeframeOrderNo, b => b.Order, (a, b) => new { Timeframe = a, TimeframeData = b })
                    .Join(yardDutyData, a => a.TimeframeData.YardDutySessionId, b => b.ID,
                    (a, b) => new { Timeframe = a.Timeframe, YardDutyData = b })
                    .Select(a => new { Timeframe = a.Timeframe, YardDutyData = a.YardDutyData })
                    .Select(a => new
                    {
                        DayID = a.Timeframe.CalendarActivityDayID,
                        Precedes = a.YardDutyData.Precedes,
                        SessionNo = a.YardDutyData.SessionNo,
                        PeriodNo = a.YardDutyData.PeriodNo,
                        Load = a.YardDutyData.Load
                    }),
                    a => a.Day.Id,
                    b => b.DayID,
                    (a, b) => new { Name = a.Activity.Name, Code = a.Activity.Code, Day = a.Day, Period = b })
                .Join(teachers, a => a.Day.Id, b => b.CalendarActivityDayID, (a, b) => new { Name = a.Name, Code = a.Code, Day = a.Day, Period = a.Period, Teacher = b })
                .GroupJoin(teacherRoomLinks, a => a.Teacher.TeacherCode, b => b.TeacherCode, (a, b) => new { Name = a.Name, Code = a.Code, Day = a.Day, Period = a.Period, Teacher = a.Teacher, Teacher2 = b })
                .SelectMany(a => a.Teacher2.DefaultIfEmpty(),
                (a, b) => new { Name = a.Name, Code = a.Code, Day = a.Day, Period = a.Period, Teacher = a.Teacher, Teacher2 = b })
                .GroupJoin(rooms,
                    a => new { DayID = a.Day.Id, RoomCode = a.Teacher2 != null ? a.Teacher2.RoomCode : "" },
                    b => new { DayID = b.CalendarActivityDayID, RoomCode = b.RoomCode },
                    (a, b) => new { Name = a.Name, Code = a.Code, Day = a.Day, Period = a.Period, Teacher = a.Teacher, Teacher2 = a.Teacher2, Room = b })
                .SelectMany(a => a.Room.DefaultIfEmpty(),
                (a, b) => new { Name = a.Name, Code = a.Code, Day = a.Day, Period = a.Period, Teacher = a.Teacher, Room = b })
                .Select(a => new CalendarActivityEventYardDuty
                {
                    ID = Guid.NewGuid(),
                    Date = a.Day.Date,
                    Code = a.Code,
                    Name = a.Name,
                    DayNo = a.Day.DayNo,
                    PeriodNo = a.Period.PeriodNo,
                    SessionNo = a.Period.SessionNo,
                    Precedes = a.Period.Precedes,
                    Load = (int)(a.Period.Load * 10),
                    Count = 0,
                    TeacherCode = a.Teacher.TeacherCode,
                    RoomCode = a.Room?.RoomCode ?? "",
                    RollClassCode = "",
                    Note = "",
                    InLieu = 0,
                    AddTeacherNo = a.Teacher.Additional ? int.Parse(!string.IsNullOrEmpty(Regex.Match(a.Teacher.TeacherCode, @"\d+").Value) ? Regex.Match(a.Teacher.TeacherCode, @"\d+").Value : "0") : 0,
                    Repeated = false
                }).ToArray();
        }

        /// <summary>
        /// Maps one activity day, choosing each archive set separately by the day's date through
        /// LookupKey. It returns nothing if the day belongs to another activity or if no timetable
        /// day key equals its date.
        /// </summary>
        public static IEnumerable<CalendarActivityEventYardDuty> Map(
            DO_CalendarActivity activity,
            DO_CalendarActivityDay day,
            IEnumerable<DO_CalendarActivityTimeframe> timeframes,
            IEnumerable<DO_CalendarActivityTeacher> teachers,
            IEnumerable<DO_CalendarActivityTeacherRoomLink> teacherRoomLinks,
            IEnumerable<DO_CalendarActivityRoom> rooms,
            Dictionary<DateTime, IEnumerable<TDS_DaysArchive>> archiveDaysCollections,
            Dictionary<DateTime, IEnumerable<TimeframeArchive>> archiveTimeframesCollections,
            Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> archivePeriodsCollections,
            Dictionary<DateTime, IEnumerable<TDS_YardDutySessionsArchive>> archiveYardDutiesCollections,
            Dictionary<DateTime, ArchiveDay> timetableDays)
        {
            // Each of the four dictionaries resolves its own key, so when their key sets differ,
            // the four sets can come from different dates. An empty dictionary makes LookupKey
            // throw.
            var archiveDays = archiveDaysCollections[LookupKey(archiveDaysCollections.Keys.ToArray(), day.Date)];
            var archiveTimeframes = archiveTimeframesCollections[LookupKey(archiveTimeframesCollections.Keys.ToArray(), day.Date)];
            var archivePeriods = archivePeriodsCollections[LookupKey(archivePeriodsCollections.Keys.ToArray(), day.Date)];
            var archiveYardDuties = archiveYardDutiesCollections[LookupKey(archiveYardDutiesCollections.Keys.ToArray(), day.Date)];

            // The numbering and linking below match the first overload, applied to the archive
            // sets chosen for this date.
            var dayData = archiveDays.ToList();
            var archiveDayData = dayData
                            .Select(a => new { Code = a.Code, No = dayData.IndexOf(a) + 1 });

            var archivePeriodData = archivePeriods
                            .Select(a => new
                            {
                                ID = a.ID,
                                Code = a.Code,
                                Load = a.Load,
                                No = archivePeriods.Where(b => b.DayID == a.DayID).OrderBy(b => b.PeriodNo).ToList().IndexOf(a) + 1
                            });

            var periodData = archiveYardDuties.ToList();

            var yardDutyData = periodData.Join(archivePeriodData, a => a.PeriodCode, b => b.Code,
                (a, b) => new
                {
                    ID = a.ID,
                    Code = a.Code,
                    Load = a.Load,
                    SessionNo = a.SessionNo,
                    Precedes = a.Precedes,
                    PeriodNo = b.No
                });

            // Starts from the timetable days instead of the activity days. The archive code join
            // supplies DayNo, and the Where keeps only entries whose key equals this day's date,
            // so the single day row is built from the day's own fields. The remaining joins match
            // the first overload, and the last Where drops every row when day.CalendarActivityID
            // differs from activity.Id.
            return
                timetableDays
                .Join(archiveDayData, a => a.Value.Code, b => b.Code, (a, b) => new { TimetableDay = a, DayData = b })
                .Where(a => a.TimetableDay.Key.Equals(day.Date))
                .Select(a => new { day.CalendarActivityID, day.Id, day.Date, DayNo = a.DayData.No })
                .Join(timeframes
                    .Join(archiveTimeframes, a => a.TimeframeOrderNo, b => b.Order, (a, b) => new { Timeframe = a, TimeframeData = b })
                    .Join(yardDutyData, a => a.TimeframeData.YardDutySessionId, b => b.ID,
                    (a, b) => new { Timeframe = a.Timeframe, YardDutyData = b })
                    .Select(a => new { Timeframe = a.Timeframe, YardDutyData = a.YardDutyData })
                    .Select(a => new { DayID = a.Timeframe.CalendarActivityDayID, Precedes = a.YardDutyData.Precedes, SessionNo = a.YardDutyData.SessionNo, PeriodNo = a.YardDutyData.PeriodNo, Load = a.YardDutyData.Load }),
                    a => a.Id,
                    b => b.DayID,
                    (a, b) => new { Day = a, Period = b })
                .Join(teachers, a => a.Day.Id, b => b.CalendarActivityDayID, (a, b) => new { Day = a.Day, Period = a.Period, Teacher = b })
                .GroupJoin(teacherRoomLinks, a => a.Teacher.TeacherCode, b => b.TeacherCode, (a, b) => new { Day = a.Day, Period = a.Period, Teacher = a.Teacher, Teacher2 = b })
                .SelectMany(a => a.Teacher2.DefaultIfEmpty(),
                (a, b) => new { Day = a.Day, Period = a.Period, Teacher = a.Teacher, Teacher2 = b })
                .GroupJoin(rooms,
                    a => new { DayID = a.Day.Id, RoomCode = a.Teacher2 != null ? a.Teacher2.RoomCode : "" },
                    b => new { DayID = b.CalendarActivityDayID, RoomCode = b.RoomCode },
                    (a, b) => new { Day = a.Day, Period = a.Period, Teacher = a.Teacher, Teacher2 = a.Teacher2, Room = b })
                .SelectMany(a => a.Room.DefaultIfEmpty(),
                (a, b) => new { Day = a.Day, Period = a.Period, Teacher = a.Teacher, Room = b })
                .Where(a => a.Day.CalendarActivityID.Equals(activity.Id))
                .Select(a => new CalendarActivityEventYardDuty
                {
                    ID = Guid.NewGuid(),
                    Date = a.Day.Date,
                    Code = activity.Code,
                    Name = activity.Name,
                    DayNo = a.Day.DayNo,
                    PeriodNo = a.Period.PeriodNo,
                    SessionNo = a.Period.SessionNo,
                    Precedes = a.Period.Precedes,
                    Load = (int)(a.Period.Load * 10),
                    Count = 0,
                    TeacherCode = a.Teacher.TeacherCode,
                    RoomCode = a.Room?.RoomCode ?? "",
                    RollClassCode = "",
                    Note = "",
                    InLieu = 0,
                    AddTeacherNo = a.Teacher.Additional ? int.Parse(!string.IsNullOrEmpty(Regex.Match(a.Teacher.TeacherCode, @"\d+").Value) ? Regex.Match(a.Teacher.TeacherCode, @"\d+").Value : "0") : 0,
                    Repeated = false
                }).ToArray();
        }

        /// <summary>
        /// Maps one activity's days against a single archive set. Days of other activities pass
        /// through the joins and are removed only by the final Where, so passing just this
        /// activity's days gives the same rows.
        /// </summary>
        public static IEnumerable<CalendarActivityEventYardDuty> Map(
            DO_CalendarActivity activity,
            IEnumerable<DO_CalendarActivityDay> days,
            IEnumerable<DO_CalendarActivityTimeframe> timeframes,
            IEnumerable<DO_CalendarActivityTeacher> teachers,
            IEnumerable<DO_CalendarActivityTeacherRoomLink> teacherRoomLinks,
            IEnumerable<DO_CalendarActivityRoom> rooms,
            IEnumerable<TDS_DaysArchive> archiveDays,
            IEnumerable<TimeframeArchive> archiveTimeframes,
            IEnumerable<TDS_PeriodsArchive> archivePeriods,
            IEnumerable<TDS_YardDutySessionsArchive> archiveYardDuties,
            Dictionary<DateTime, ArchiveDay> timetableDays)
        {
            // The numbering and linking below match the first overload.
            var dayData = archiveDays.ToList();
            var archiveDayData = dayData
                .Select(a => new { Code = a.Code, No = dayData.IndexOf(a) + 1 });

            var archivePeriodData = archivePeriods
                .Select(a => new
                {
                    ID = a.ID,
                    Code = a.Code,
                    Load = a.Load,
                    No = archivePeriods.Where(b => b.DayID == a.DayID).OrderBy(b => b.PeriodNo).ToList().IndexOf(a) + 1
                });

            var periodData = archiveYardDuties.ToList();

            var yardDutyData = periodData.Join(archivePeriodData, a => a.PeriodCode, b => b.Code,
                (a, b) => new
                {
                    ID = a.ID,
                    Code = a.Code,
                    Load = a.Load,
                    SessionNo = a.SessionNo,
                    Precedes = a.Precedes,
                    PeriodNo = b.No
                });

            // Same chain as the first overload without the activities join. The
            // timeframe-to-session step projects straight to the period fields, and Name and Code
            // come from activity.
            return days
                .Join(timetableDays, a => a.Date, b => b.Key, (a, b) => new { Day = a, TimetableDay = b })
                .Join(archiveDayData, a => a.TimetableDay.Value.Code, b => b.Code, (a, b) => new { a.Day.CalendarActivityID, a.Day.Id, a.Day.Date, DayNo = b.No })
                .Join(timeframes
                    .Join(archiveTimeframes, a => a.TimeframeOrderNo, b => b.Order, (a, b) => new { Timeframe = a, TimeframeData = b })
                    .Join(yardDutyData, a => a.TimeframeData.YardDutySessionId, b => b.ID,
                    (a, b) => new { DayID = a.Timeframe.CalendarActivityDayID, Precedes = b.Precedes, SessionNo = b.SessionNo, PeriodNo = b.PeriodNo, Load = b.Load }),
                    a => a.Id,
                    b => b.DayID,
                    (a, b) => new { Day = a, Period = b })
                .Join(teachers, a => a.Day.Id, b => b.CalendarActivityDayID, (a, b) => new { Day = a.Day, Period = a.Period, Teacher = b })
                .GroupJoin(teacherRoomLinks, a => a.Teacher.TeacherCode, b => b.TeacherCode, (a, b) => new { Day = a.Day, Period = a.Period, Teacher = a.Teacher, Teacher2 = b })
                .SelectMany(a => a.Teacher2.DefaultIfEmpty(),
                (a, b) => new { Day = a.Day, Period = a.Period, Teacher = a.Teacher, Teacher2 = b })
                .GroupJoin(rooms,
                    a => new { DayID = a.Day.Id, RoomCode = a.Teacher2 != null ? a.Teacher2.RoomCode : "" },
                    b => new { DayID = b.CalendarActivityDayID, RoomCode = b.RoomCode },
                    (a, b) => new { Day = a.Day, Period = a.Period, Teacher = a.Teacher, Teacher2 = a.Teacher2, Room = b })
                .SelectMany(a => a.Room.DefaultIfEmpty(),
                (a, b) => new { Day = a.Day, Period = a.Period, Teacher = a.Teacher, Room = b })
                .Where(a => a.Day.CalendarActivityID.Equals(activity.Id))
                .Select(a => new CalendarActivityEventYardDuty
                {
                    ID = Guid.NewGuid(),
                    Date = a.Day.Date,
                    Code = activity.Code,
                    Name = activity.Name,
                    DayNo = a.Day.DayNo,
                    PeriodNo = a.Period.PeriodNo,
                    SessionNo = a.Period.SessionNo,
                    Precedes = a.Period.Precedes,
                    Load = (int)(a.Period.Load * 10),
                    Count = 0,
                    TeacherCode = a.Teacher.TeacherCode,
                    RoomCode = a.Room?.RoomCode ?? "",
                    RollClassCode = "",
                    Note = "",
                    InLieu = 0,
                    AddTeacherNo = a.Teacher.Additional ? int.Parse(!string.IsNullOrEmpty(Regex.Match(a.Teacher.TeacherCode, @"\d+").Value) ? Regex.Match(a.Teacher.TeacherCode, @"\d+").Value : "0") : 0,
                    Repeated = false
                }).ToArray();
        }

        /// <summary>
        /// Batch form of the per-day overload: each day of each activity is mapped on its own, so
        /// each day gets the archive sets that LookupKey picks for its date. Rows come grouped by
        /// activity in input order, then by day.
        /// </summary>
        public static IEnumerable<CalendarActivityEventYardDuty> Map(
            IEnumerable<DO_CalendarActivity> activities,
            IEnumerable<DO_CalendarActivityDay> days,
            IEnumerable<DO_CalendarActivityTimeframe> timeframes,
            IEnumerable<DO_CalendarActivityTeacher> teachers,
            IEnumerable<DO_CalendarActivityTeacherRoomLink> teacherRoomLinks,
            IEnumerable<DO_CalendarActivityRoom> rooms,
            Dictionary<DateTime, IEnumerable<TDS_DaysArchive>> archiveDaysCollections,
            Dictionary<DateTime, IEnumerable<TimeframeArchive>> archiveTimeframesCollections,
            Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> archivePeriodsCollections,
            Dictionary<DateTime, IEnumerable<TDS_YardDutySessionsArchive>> archiveYardDutiesCollections,
            Dictionary<DateTime, ArchiveDay> timetableDays)
        {
            // Collects rows from every per-day call; it is empty when activities is empty or no
            // day yields a row.
            List<CalendarActivityEventYardDuty> results = new List<CalendarActivityEventYardDuty>();

            foreach (var activity in activities)
            {
                // Lazy filter that the inner loop evaluates once for this activity. A day whose
                // CalendarActivityID matches no activity is never mapped.
                IEnumerable<DO_CalendarActivityDay> activityDays = days.Where(a => a.CalendarActivityID.Equals(activity.Id));

                // Each call repeats the archive lookups and the numbering for its day, so the cost
                // grows with the number of days.
                foreach (var day in activityDays)
                    results.AddRange(Map(activity, day, timeframes, teachers, teacherRoomLinks, rooms, archiveDaysCollections, archiveTimeframesCollections, archivePeriodsCollections, archiveYardDutiesCollections, timetableDays));
            }

            return results;
        }

        /// <summary>
        /// Picks which dated archive set applies to a date. It returns the latest key that is on
        /// or before the date, whatever the dictionary's enumeration order. If no key qualifies, it
        /// falls back to the earliest key. An empty key set makes Min throw
        /// InvalidOperationException.
        /// </summary>
        static private DateTime LookupKey(DateTime[] keys, DateTime startDate)
        {
            // This picks the nearest earlier date, not the order the keys come in. For example,
            // with keys enumerated as 1 Feb then 1 Jan, a date of 15 Feb gets 1 Feb, and a date of
            // 20 Jan gets 1 Jan.
            var key = keys.Where(a => a <= startDate).OrderByDescending(a => a).FirstOrDefault();
            // Reached when no key is on or before the date, e.g. keys 1 Jan and 1 Feb with a date
            // of the preceding 10 Dec give 1 Jan. A qualifying key equal to DateTime.MinValue also
            // lands here, and Min then returns that same key.
            if (key == default(DateTime)) key = keys.Min();
            return key;
        }
    }
}
