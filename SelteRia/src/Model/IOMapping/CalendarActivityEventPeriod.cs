/*
 * Turns calendar activity records into flat timetable period entries. Each activity day is matched
 * to a numbered archived timetable day through the date-keyed timetableDays dictionary, and its
 * timeframes are matched to numbered archived periods. Each of its teachers is then paired with an
 * optional room. Every entry is one combination of day, period, teacher and room, and Count, Note,
 * InLieu and Repeated always get fixed defaults. Two overloads use one archive set for all dates.
 * The other two pick the archive sets by date through LookupKey, the multi-activity one by looping
 * over days and calling the single-day overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping
{
    /// <summary>
    /// One timetable period entry for a calendar activity. Day and period numbers are 1-based
    /// positions within the timetable archive, not stored identifiers.
    /// </summary>
    public class CalendarActivityEventPeriod
    {
        /// <summary>
        /// Not read from any input record; Map fills it with a fresh Guid, so mapping the same data
        /// twice gives different IDs.
        /// </summary>
        public System.Guid ID { get; set; }
        public System.DateTime Date { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public int DayNo { get; set; }
        public int PeriodNo { get; set; }
        /// <summary>
        /// Map sets this to ten times the archived period's load, cast to int, so a load of 2
        /// becomes 20.
        /// </summary>
        public int Load { get; set; }
        /// <summary>
        /// Map always sets this to 0; nothing in the mapping counts anything into it.
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// Map creates a separate entry for each teacher of an activity day, so a day with two
        /// teachers yields two entries per period.
        /// </summary>
        public string TeacherCode { get; set; }
        /// <summary>
        /// Map leaves this empty when the teacher has no room link or the linked room is not a room
        /// of that activity day.
        /// </summary>
        public string RoomCode { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Map always sets this to 0, like Count and Repeated.
        /// </summary>
        public int InLieu { get; set; }
        public bool Repeated { get; set; }

        /// <summary>
        /// Maps every activity against one archive set, so all dates are numbered with the same
        /// archived days and periods regardless of when they fall. Activities link to days by Id,
        /// and days link to timeframes and teachers by day Id, all as inner joins. An activity day
        /// with no matching timeframe or no teacher therefore produces nothing.
        /// </summary>
        public static IEnumerable<CalendarActivityEventPeriod> Map(
    IEnumerable<DO_CalendarActivity> activities,
    IEnumerable<DO_CalendarActivityDay> days,
    IEnumerable<DO_CalendarActivityTimeframe> timeframes,
    IEnumerable<DO_CalendarActivityTeacher> teachers,
    IEnumerable<DO_CalendarActivityTeacherRoomLink> teacherRoomLinks,
    IEnumerable<DO_CalendarActivityRoom> rooms,
    IEnumerable<TDS_DaysArchive> archiveDays,
    IEnumerable<TimeframeArchive> archiveTimeframes,
    IEnumerable<TDS_PeriodsArchive> archivePeriods,
    Dictionary<DateTime, ArchiveDay> timetableDays)
        {
            // Materialised so IndexOf in the next query searches a fixed list instead of
            // re-enumerating archiveDays for every element.
            var dayData = archiveDays.ToList();
            // Day number is the 1-based position in the archive list order; the third archived day
            // gets 3. IndexOf uses equality, so two equal entries would share the first one's
            // number.
            var dayNoPairs = dayData.Select(a => new { a.Code, No = dayData.IndexOf(a) + 1 });

            // Period number is the 1-based rank among periods of the same archive day, ordered by
            // PeriodNo. PeriodNo values 2, 5 and 7 become 1, 2 and 3. This is lazy and recomputed
            // for each element every time the sequence is enumerated.
            var periodData = archivePeriods.Select(a => new
            {
                ID = a.ID,
                Code = a.Code,
                Load = a.Load,
                No = archivePeriods.Where(b => b.DayID == a.DayID).OrderBy(b => b.PeriodNo).ToList().IndexOf(a) + 1
            });

            // Inner joins: an activity day whose date is missing from timetableDays, or whose
            // timetable day code has no archived day, produces no entries at all.
            var dayNumbers = from day in days
                             join timetableDay in timetableDays on day.Date equals timetableDay.Key
                             join dayNo in dayNoPairs on timetableDay.Value.Code equals dayNo.Code
                             select new { day.CalendarActivityID, day.Id, day.Date, dayNo.No };

            // Timeframes reach periods by order number: TimeframeOrderNo must equal an archived
            // timeframe's Order, whose PeriodId must be an archived period ID. A timeframe with no
            // such match is dropped, and an Order that appears in two archived timeframes doubles
            // its rows.
            var periodLoads = from timeframe in timeframes
                              join archiveTimeframe in archiveTimeframes on timeframe.TimeframeOrderNo equals archiveTimeframe.Order
                              join period in periodData on archiveTimeframe.PeriodId equals period.ID
                              select new { timeframe.CalendarActivityDayID, period.No, period.Load };

            // The result is a cross product per activity day: 3 matched periods, 2 teachers and
            // one room link each give 6 entries. Room links are matched by TeacherCode only, so a
            // teacher with links to two rooms yields entries for both links. A link whose room is
            // not listed for the same day keeps the entry, with RoomCode empty.
            return (from activity in activities
                    join dayInfo in dayNumbers on activity.Id equals dayInfo.CalendarActivityID
                    join periodInfo in periodLoads on dayInfo.Id equals periodInfo.CalendarActivityDayID
                    join teacher in teachers on dayInfo.Id equals teacher.CalendarActivityDayID
                    join teacherRoomLink in teacherRoomLinks on teacher.TeacherCode equals teacherRoomLink.TeacherCode into g1
                    from teacherRoomLink in g1.DefaultIfEmpty()
                    join room in rooms
                        on new { DayID = dayInfo.Id, RoomCode = teacherRoomLink != null ? teacherRoomLink.RoomCode : "" }
                        equals new { DayID = room.CalendarActivityDayID, room.RoomCode } into g2
                    from room in g2.DefaultIfEmpty()
                    select new CalendarActivityEventPeriod
                    {
                        // A new Guid is generated per entry on every call. ToArray materialises
                        // the set, so the IDs stay fixed for the returned collection.
                        ID = Guid.NewGuid(),
                        Date = dayInfo.Date,
                        Code = activity.Code,
                        Name = activity.Name,
                        DayNo = dayInfo.No,
                        PeriodNo = periodInfo.No,
                        Load = (int)(periodInfo.Load * 10),
                        Count = 0,
                        TeacherCode = teacher.TeacherCode,
                        RoomCode = room?.RoomCode ?? "",
                        Note = "",
                        InLieu = 0,
                        Repeated = false
                    }).ToArray();
        }

        /// <summary>
        /// Same pipeline as the multi-activity overload, but for one activity. All supplied days
        /// are numbered and joined first, and the where clause near the end then keeps only rows
        /// whose day belongs to this activity.
        /// </summary>
        public static IEnumerable<CalendarActivityEventPeriod> Map(
            DO_CalendarActivity activity,
            IEnumerable<DO_CalendarActivityDay> days,
            IEnumerable<DO_CalendarActivityTimeframe> timeframes,
            IEnumerable<DO_CalendarActivityTeacher> teachers,
            IEnumerable<DO_CalendarActivityTeacherRoomLink> teacherRoomLinks,
            IEnumerable<DO_CalendarActivityRoom> rooms,
            IEnumerable<TDS_DaysArchive> archiveDays,
            IEnumerable<TimeframeArchive> archiveTimeframes,
            IEnumerable<TDS_PeriodsArchive> archivePeriods,
            Dictionary<DateTime, ArchiveDay> timetableDays)
        {
            var dayData = archiveDays.ToList();
            // Same 1-based list-position numbering as the multi-activity overload.
            var dayNoPairs = dayData.Select(a => new { a.Code, No = dayData.IndexOf(a) + 1 });

            var periodData = archivePeriods.Select(a => new
            {
                ID = a.ID,
                Code = a.Code,
                Load = a.Load,
                No = archivePeriods.Where(b => b.DayID == a.DayID).OrderBy(b => b.PeriodNo).ToList().IndexOf(a) + 1
            });

            // Not yet limited to this activity; days of other activities pass through here and are
            // discarded only by the later where clause.
            var dayNumbers = from day in days
                             join timetableDay in timetableDays on day.Date equals timetableDay.Key
                             join dayNo in dayNoPairs on timetableDay.Value.Code equals dayNo.Code
                             select new { day.CalendarActivityID, day.Id, day.Date, dayNo.No };

            var periodLoads = from timeframe in timeframes
                              join archiveTimeframe in archiveTimeframes on timeframe.TimeframeOrderNo equals archiveTimeframe.Order
                              join period in periodData on archiveTimeframe.PeriodId equals period.ID
                              select new { timeframe.CalendarActivityDayID, period.No, period.Load };

            // There is no join on activities here, so Code and Name always come from the single
            // activity argument rather than from a matched record.
            return (from dayInfo in dayNumbers
                    join periodInfo in periodLoads on dayInfo.Id equals periodInfo.CalendarActivityDayID
                    join teacher in teachers on dayInfo.Id equals teacher.CalendarActivityDayID
                    join teacherRoomLink in teacherRoomLinks on teacher.TeacherCode equals teacherRoomLink.TeacherCode into g1
                    from teacherRoomLink in g1.DefaultIfEmpty()
                    join room in rooms
                        on new { DayID = dayInfo.Id, RoomCode = teacherRoomLink != null ? teacherRoomLink.RoomCode : "" }
                        equals new { DayID = room.CalendarActivityDayID, room.RoomCode } into g2
                    from room in g2.DefaultIfEmpty()
                    where dayInfo.CalendarActivityID.Equals(activity.Id)
                    select new CalendarActivityEventPeriod
                    {
                        ID = Guid.NewGuid(),
                        Date = dayInfo.Date,
                        Code = activity.Code,
                        Name = activity.Name,
                        DayNo = dayInfo.No,
                        PeriodNo = periodInfo.No,
                        Load = (int)(periodInfo.Load * 10),
                        Count = 0,
                        TeacherCode = teacher.TeacherCode,
                        RoomCode = room?.RoomCode ?? "",
                        Note = "",
                        InLieu = 0,
                        Repeated = false
                    }).ToArray();
        }

        /// <summary>
        /// Maps a single activity day. Its archive sets are chosen by date through LookupKey, so
        /// the numbering matches the archive in force on day.Date. If day.CalendarActivityID is not
        /// activity.Id, the final where clause removes every row and the result is empty.
        /// </summary>
        public static IEnumerable<CalendarActivityEventPeriod> Map(
            DO_CalendarActivity activity,
            DO_CalendarActivityDay day,
            IEnumerable<DO_CalendarActivityTimeframe> timeframes,
            IEnumerable<DO_CalendarActivityTeacher> teachers,
            IEnumerable<DO_CalendarActivityTeacherRoomLink> teacherRoomLinks,
            IEnumerable<DO_CalendarActivityRoom> rooms,
            Dictionary<DateTime, IEnumerable<TDS_DaysArchive>> archiveDaysCollections,
            Dictionary<DateTime, IEnumerable<TimeframeArchive>> archiveTimeframesCollections,
            Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> archivePeriodsCollections,
            Dictionary<DateTime, ArchiveDay> timetableDays)
        {
            // Each archive set is chosen separately by date, so days, timeframes and periods can
            // come from different archive keys if the three dictionaries are keyed differently.
            var archiveDays = archiveDaysCollections[LookupKey(archiveDaysCollections.Keys.ToArray(), day.Date)];
            var archiveTimeframes = archiveTimeframesCollections[LookupKey(archiveTimeframesCollections.Keys.ToArray(), day.Date)];
            var archivePeriods = archivePeriodsCollections[LookupKey(archivePeriodsCollections.Keys.ToArray(), day.Date)];

            // Day numbers here are positions within the archive selected for this date, so the
            // same day code can get different numbers on dates that resolve to different archive
            // keys.
            var dayData = archiveDays.ToList();
            var dayNoPairs = dayData.Select(a => new { a.Code, No = dayData.IndexOf(a) + 1 });

            // Period ranks are likewise computed within the selected archive only.
            var periodData = archivePeriods.Select(a => new
            {
                ID = a.ID,
                Code = a.Code,
                Load = a.Load,
                No = archivePeriods.Where(b => b.DayID == a.DayID).OrderBy(b => b.PeriodNo).ToList().IndexOf(a) + 1
            });

            // Only the timetable day for this activity day's date takes part. A date missing from
            // timetableDays yields no entries.
            var dayNumbers = from timetableDay in timetableDays
                             join dayNo in dayNoPairs on timetableDay.Value.Code equals dayNo.Code
                             where timetableDay.Key.Equals(day.Date)
                             select new { day.CalendarActivityID, day.Id, day.Date, dayNo.No };

            // Timeframes of every activity day are joined here; only those whose
            // CalendarActivityDayID equals this day's Id survive the join that follows.
            var periodLoads = from timeframe in timeframes
                              join archiveTimeframe in archiveTimeframes on timeframe.TimeframeOrderNo equals archiveTimeframe.Order
                              join period in periodData on archiveTimeframe.PeriodId equals period.ID
                              select new { timeframe.CalendarActivityDayID, period.No, period.Load };

            // timetableDays has unique keys, so at most one timetable day matches the date, and
            // dayNumbers has one row per archived day carrying that timetable day's code, normally
            // one.
            return (from dayInfo in dayNumbers
                    join periodInfo in periodLoads on dayInfo.Id equals periodInfo.CalendarActivityDayID
                    join teacher in teachers on dayInfo.Id equals teacher.CalendarActivityDayID
                    join teacherRoomLink in teacherRoomLinks on teacher.TeacherCode equals teacherRoomLink.TeacherCode into g1
                    from teacherRoomLink in g1.DefaultIfEmpty()
                    join room in rooms
                        on new { DayID = dayInfo.Id, RoomCode = teacherRoomLink != null ? teacherRoomLink.RoomCode : "" }
                        equals new { DayID = room.CalendarActivityDayID, room.RoomCode } into g2
                    from room in g2.DefaultIfEmpty()
                    where dayInfo.CalendarActivityID.Equals(activity.Id)
                    select new CalendarActivityEventPeriod
                    {
                        ID = Guid.NewGuid(),
                        Date = dayInfo.Date,
                        Code = activity.Code,
                        Name = activity.Name,
                        DayNo = dayInfo.No,
                        PeriodNo = periodInfo.No,
                        Load = (int)(periodInfo.Load * 10),
                        Count = 0,
                        TeacherCode = teacher.TeacherCode,
                        RoomCode = room?.RoomCode ?? "",
                        Note = "",
                        InLieu = 0,
                        Repeated = false
                    }).ToArray();
        }

        /// <summary>
        /// Maps each activity day on its own, so each date uses the archive in force on that date.
        /// Activities without days contribute nothing. An activity Id listed twice maps its days
        /// twice.
        /// </summary>
        public static IEnumerable<CalendarActivityEventPeriod> Map(
     IEnumerable<DO_CalendarActivity> activities,
     IEnumerable<DO_CalendarActivityDay> days,
     IEnumerable<DO_CalendarActivityTimeframe> timeframes,
     IEnumerable<DO_CalendarActivityTeacher> teachers,
     IEnumerable<DO_CalendarActivityTeacherRoomLink> teacherRoomLinks,
     IEnumerable<DO_CalendarActivityRoom> rooms,
     Dictionary<DateTime, IEnumerable<TDS_DaysArchive>> archiveDaysCollections,
     Dictionary<DateTime, IEnumerable<TimeframeArchive>> archiveTimeframesCollections,
     Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> archivePeriodsCollections,
     Dictionary<DateTime, ArchiveDay> timetableDays)
        {
            // Collects results in activity order, and within each activity in the order its days
            // appear in the days sequence.
            var list = new List<CalendarActivityEventPeriod>();
            foreach (var item in activities)
            {
                // Lazy filter over the whole days sequence, rerun for each activity. The work
                // grows with activities times days, and days must be re-enumerable.
                var day = days.Where(a => a.CalendarActivityID.Equals(item.Id));
                // Each day is mapped on its own, so a timeline whose archives change between two
                // dates gets correct numbering on both sides of the change.
                foreach (var dayResult in day)
                {
                    // The per-day overload filters every input again by day Id, so passing the
                    // full timeframes, teachers and rooms collections is correct, just repeated
                    // work for each day.
                    list.AddRange(
                        CalendarActivityEventPeriod.Map(
                        activity: item,
                        day: dayResult,
                        timeframes: timeframes,
                        teachers: teachers,
                        teacherRoomLinks: teacherRoomLinks,
                        rooms: rooms,
                        archiveDaysCollections: archiveDaysCollections,
                        archiveTimeframesCollections: archiveTimeframesCollections,
                        archivePeriodsCollections: archivePeriodsCollections,
                        timetableDays: timetableDays
                        )
                        );
                }
            }
            // Empty when there are no activities or none has a day, in which case LookupKey is
            // never called and empty archive dictionaries do not throw.
            return list;
        }

        /// <summary>
        /// Picks the latest key that falls on or before the date. If no key
        /// qualifies, it falls back to the earliest key. The result is always one of the keys, so
        /// the dictionary indexers that use it cannot miss. An empty key set makes Min throw.
        /// </summary>
        private static DateTime LookupKey(DateTime[] keys, DateTime startDate)
        {
            // DefaultIfEmpty supplies default(DateTime) when no key is on or before startDate, so
            // Max returns that default instead of throwing. With keys K1 < K2: a date between them
            // gives K1, a date equal to K2 gives K2, and a date before K1 gives the default.
            var date = keys.Where(a => a <= startDate).DefaultIfEmpty().Max();
            // This test also fires when DateTime.MinValue is itself a key and is the only one that
            // qualifies. Min then returns that same key, so the result is unchanged.
            if (date == default(DateTime))
                date = keys.Min();
            return date;
        }
    }
}
