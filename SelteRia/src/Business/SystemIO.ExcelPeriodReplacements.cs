/*
 * Builds the rows for an Excel export of teacher period replacements. Each active replacement is
 * paired with its absence, then joined to the matching timetable lesson, timeframe, period and
 * day, and to any calendar activity linked to the absence. Pairs whose lesson has a matching
 * cancellation are dropped. Every remaining pair becomes one flat row of display strings and
 * scaled numbers, ordered by absence date with duplicate rows removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// The returned sequence is deferred, so the long join chain runs when the caller
        /// enumerates it. Only the two lists built first are read immediately.
        /// </summary>
        private static IEnumerable GetExcelTeacherPeriodReplacements(
              BaseArchiveData baseData
            , IEnumerable<TimeframeArchive> timeframes
            , CalendarActivityBundle calActData
            , IEnumerable<TeacherDetail> teachrList
            , BaseTeacherDOData teachrData
            , IEnumerable<EmergencyTeacher> emTeacher
            , BaseRoomDOData roomDOData
            , IEnumerable<TimetableData> timetables
            , string dateFormat)
        {
            // The inner join drops any replacement whose absence ID has no matching absence. The
            // filter keeps only replacements that are not obsolete, not marked not required, and
            // have a replacement teacher code, so a row with an empty code never reaches the
            // export.
            var t = teachrData.TeacherReplacements.Join(teachrData.TeacherAbsences, a => a.TeacherAbsenceID, b => b.ID, (a, b) => new { a, b })
                    .Where(a => !a.a.Obsolete && !string.IsNullOrEmpty(a.a.ReplacementTeacherCode) && !a.a.NotRequired).Select(a => new { Replacememt = a.a, Absence = a.b }).ToList();

            // Flattens calendar data into one row per activity, day, timeframe, teacher and room,
            // with a null room when the day has none. Timeframes and teachers are both matched on
            // the day ID, so a day with 2 timeframes and 3 teachers yields 6 rows before rooms are
            // added.
            var r = calActData.CalendarActivities.Join(calActData.CalendarActivityDays, a => a.ID, b => b.CalendarActivityID, (a, b) => new { act = a, day = b })
                .Join(calActData.CalendarActivityTimeframes, a => a.day.ID, c => c.CalendarActivityDayID, (a, c) => new { acttday = a, tf = c })
                .Join(calActData.CalendarActivityTeachers, a => a.acttday.day.ID, d => d.CalendarActivityDayID, (a, d) => new { tfact = a, tchr = d })
                .GroupJoin(calActData.CalendarActivityRooms, a => a.tfact.acttday.day.ID, e => e.CalendarActivityDayID, (a, e1) => new { tfactTchr = a, e1 })
                .SelectMany(a => a.e1.DefaultIfEmpty(), (a, e) => new { act = a.tfactTchr.tfact.acttday.act, day = a.tfactTchr.tfact.acttday.day, tf = a.tfactTchr.tfact.tf, tchr = a.tfactTchr.tchr, room = e }).ToList();

            // The teacher and emergency-teacher lookups are left joins, so rows without a match
            // are kept, but several teachers sharing one code multiply the rows. The timeframe,
            // period and day joins are inner joins, so an absence with no timeframe of that order
            // carrying a period is dropped. A null calendar timeframe or teacher ID becomes -1 in
            // the calendar key. The cancellation group join followed by the null filter keeps only
            // lessons with no cancellation on the same group row, timeframe order and date.
            var timetable = t.GroupJoin(teachrList, a => a.Replacememt.ReplacementTeacherCode, c => c.Code, (a, c_gp) => new { a, c_gp })
                     .SelectMany(a => a.c_gp.DefaultIfEmpty(), (a, c) => new { a, c })
                     .GroupJoin(emTeacher, a => a.a.a.Replacememt.ReplacementTeacherCode, d => d.Code, (a, d_gp) => new { a, d_gp })
                     .SelectMany(a => a.d_gp.DefaultIfEmpty(), (a, d) => new { a, d })
                     .GroupJoin(teachrList, a => a.a.a.a.a.Absence.TeacherCode, e => e.Code, (a, e_gp) => new { a, e_gp })
                     .SelectMany(a => a.e_gp.DefaultIfEmpty(), (a, e) => new
                     {
                         rep = a.a.a.a.a.a.Replacememt,
                         abs = a.a.a.a.a.a.Absence,
                         tchr = e
                     }).GroupJoin(timetables, a => new { a.rep.GroupRowID, a.abs.TimeframeOrderNo }, b => new { b.GroupRowID, b.TimeframeOrderNo }, (a, b_gp) => new { a, b_gp })
                    .SelectMany(a => a.b_gp.DefaultIfEmpty(), (a, b) => new { a, b })
                    .Join(timeframes.Where(x => x.PeriodId.HasValue), a => a.a.a.abs.TimeframeOrderNo, q => q.Order, (a, q) => new { a, q })
                    .Join(baseData.Periods, a => a.q.PeriodId, ap => ap.ID, (a, ap) => new { a, ap })
                    .Join(baseData.Days, a => a.a.q.DayID, ad => ad.ID, (a, ad) => new { a, ad })
                    .GroupJoin(r, a => new { timeframeID = a.a.a.a.a.a.abs.CalendarActivityTimeframeID ?? -1, tchrID = a.a.a.a.a.a.abs.CalendarActivityTeacherID ?? -1 }, e => new { timeframeID = e.tf.ID, tchrID = e.tchr.ID }, (a, e_gp) => new { a, e_gp })
                        .SelectMany(a => a.e_gp.DefaultIfEmpty(), (a, e) => new { a, e })
                        .GroupJoin(teachrData.LessonCancellations, a => new { a.a.a.a.a.a.a.a.rep.GroupRowID, a.a.a.a.a.a.a.a.abs.TimeframeOrderNo, a.a.a.a.a.a.a.a.abs.Date }, f => new { f.GroupRowID, f.TimeframeOrderNo, f.Date }, (a, f2) => new { a, f2 })
                        .SelectMany(a => a.f2.DefaultIfEmpty(), (a, f) => new { a, f })
                        .Where(a => a.f == null)
                        .OrderBy(a => a.a.a.a.a.a.a.a.a.a.abs.Date)
                        .Select(a =>
                        {
                            // Each extra ".a" steps one join level deeper into the nested results,
                            // so these depths must change whenever a join is added or removed
                            // above.
                            var entry = a.a.a;
                            var calendar = entry.e;
                            var day = entry.a.a.ad;
                            var period = entry.a.a.a.ap;
                            var lesson = entry.a.a.a.a.a.b;
                            var replacement = entry.a.a.a.a.a.a.a;
                            // A missing room counts as not additional, so a type 1 activity
                            // qualifies only through the teacher flag or a room explicitly flagged
                            // as additional.
                            bool additionalActivity = calendar != null && calendar.act.ActivityType == 1 && (calendar.tchr.Additional || (calendar.room?.Additional ?? false));

                            // ClassCode falls back from the lesson's class to the code of a
                            // non-type-1 activity, else an empty string. Counts use CountEdit only
                            // when the row is edited and CountEdit is set. For example, Editted
                            // true, CountEdit null and Count 0.5 gives 50. Distinct compares every
                            // property, so rows that are multiplied by the joins collapse only
                            // when all of their columns are equal.
                            return new
                            {
                                Date = replacement.abs.Date.ToString(dateFormat)
                                ,
                                DayOrder = day.Order
                                ,
                                DayCode = day.Code
                                ,
                                PeriodOrder = period.Order
                                ,
                                PeriodCode = period.Code
                                ,
                                RollClassCode = (lesson != null && lesson.RollClass != null) ? lesson.RollClass.Code : ""
                                ,
                                ClassCode = (lesson != null) ? lesson.ClassCode : (calendar != null && calendar.act.ActivityType != 1) ? calendar.act.Code : ""
                                ,
                                AbsentTeacherCode = additionalActivity ? "" : replacement.abs.TeacherCode
                                ,
                                ReplacementTeacherCode = replacement.rep.ReplacementTeacherCode
                                ,
                                ReplacementLoad = replacement.rep.Load * 100
                                ,
                                // counts, if edited, will use the edited.
                                Count = (replacement.rep.Editted ? (replacement.rep.CountEdit ?? replacement.rep.Count) : replacement.rep.Count) * 100
                                ,
                                ReplacementInLieu = replacement.rep.InLieu * 100
                                ,
                                ReplacementNotes = replacement.rep.Notes
                                ,
                                ActivityCode = additionalActivity ? calendar.act.Code : ""
                                ,
                                Duplicate = replacement.rep.DuplicateTeacherReplacementID != null ? "TRUE" : "FALSE"
                                ,
                                RoomCode = lesson != null ? lesson.RoomCode ?? "" : ""
                            };
                        }).Distinct();
            // The query is wrapped as a queryable over the in-memory sequence. It does not
            // translate to any database query.
            return timetable.AsQueryable();

        }
    }
}
