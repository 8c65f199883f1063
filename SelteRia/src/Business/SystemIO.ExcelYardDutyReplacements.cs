/*
 * Builds the rows for a yard-duty replacement export. Each row describes one replacement teacher
 * covering an absent teacher's yard-duty session. Active replacements are paired with their
 * absences and then with timeframes, yard-duty sessions and days. Absences whose session was
 * cancelled are dropped, and an optional calendar-activity match decides the do-not-pay code. Rows
 * are sorted by absence date, the dates are formatted, and duplicates are removed before
 * returning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using static SelteRia.Business.SystemIO;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        //AT001 - Teacher Yard duty sessions
        private static IEnumerable GetExcelTeacherYardDutySessionReplacements(BaseArchiveData baseData, IEnumerable<
           TimeframeArchive> timeframes, CalendarActivityBundle calActData, IEnumerable<TeacherDetail> teachrList, BaseTeacherDOData teachrData,
           IEnumerable<EmergencyTeacher> emTeacher, BaseRoomDOData roomDOData, IEnumerable<TimetableData> timetables, string dateFormat)
        {
            // Keeps only replacements that are not obsolete and name a replacement teacher, each
            // paired with the absence it belongs to.
            var repsAbsList = teachrData.TeacherReplacements.Join(teachrData.TeacherAbsences, a => a.TeacherAbsenceID, b => b.ID,
                   (a, b) => new { Replacememt = a, Absence = b })
                    .Where(a => !a.Replacememt.Obsolete
                             && !string.IsNullOrEmpty(a.Replacememt.ReplacementTeacherCode)).ToList()
                    .Select(a => new { Replacememt = a.Replacememt, Absence = a.Absence })
                    .Distinct();
            // Flattens calendar activities into one row per day, timeframe and teacher
            // combination, so a day with 2 timeframes and 3 teachers yields 6 rows. Days without a
            // timeframe or teacher drop out, while days without a room are kept with a null room.
            var calAct = calActData.CalendarActivities.Join(calActData.CalendarActivityDays, a => a.ID, b => b.CalendarActivityID,
                (a, b) => new { act = a, day = b })
                .Join(calActData.CalendarActivityTimeframes, a => a.day.ID, c => c.CalendarActivityDayID,
                (a, c) => new { actdy = a, tf = c })
                .Join(calActData.CalendarActivityTeachers, a => a.actdy.day.ID, d => d.CalendarActivityDayID,
                (a, d) => new { actdytf = a, tchr = d })
                .GroupJoin(calActData.CalendarActivityRooms, a => a.actdytf.actdy.day.ID, e1 => e1.CalendarActivityDayID,
                (a, e1) => new { actdytftchr = a, e1 = e1 })
                .SelectMany(a => a.e1.DefaultIfEmpty(),
                (a, e) => new
                {
                    act = a.actdytftchr.actdytf.actdy.act,
                    day = a.actdytftchr.actdytf.actdy.day,
                    tf = a.actdytftchr.actdytf.tf,
                    tchr = a.actdytftchr.tchr,
                    rm = e
                }).ToList();
            // Teacher, emergency-teacher and timetable matches are left joins, so they can add
            // rows but never remove them. The timeframe join, filtered to timeframes with a
            // yard-duty session, limits output to yard duty. Null calendar IDs become -1 before
            // the calendar join. The anti-join on lesson cancellations, matched by group row,
            // timeframe order and date, drops cancelled sessions.
            var cls = repsAbsList.GroupJoin(teachrList, a => a.Replacememt.ReplacementTeacherCode, c => c.Code,
                 (a, c_gp) => new { a = a, c_gp = c_gp }).SelectMany(a => a.c_gp.DefaultIfEmpty(), (a, c) => new { repTchr = a, c })
            .GroupJoin(emTeacher, a => a.repTchr.a.Replacememt.ReplacementTeacherCode, d => d.Code,
                (a, d_gp) => new { repTchrC = a, d_gp = d_gp })
                .SelectMany(a => a.d_gp.DefaultIfEmpty(), (a, d) => new { repEm = a, d })
                .GroupJoin(teachrList, a => a.repEm.repTchrC.repTchr.a.Absence.TeacherCode, e => e.Code,
                (a, e_gp) => new { repEmD = a, e_gp = e_gp }).SelectMany(a => a.e_gp.DefaultIfEmpty(),
                (a, e) => new { rep = a.repEmD.repEm.repTchrC.repTchr.a.Replacememt, abs = a.repEmD.repEm.repTchrC.repTchr.a.Absence, e }).GroupJoin(timetables,
                a => new { a.rep.GroupRowID, a.abs.TimeframeOrderNo }, b => new { b.GroupRowID, b.TimeframeOrderNo },
                (a, b_gp) => new { repAbs = a, b_gp = b_gp }).SelectMany(a => a.b_gp.DefaultIfEmpty(), (a, b) => new { repAbsGrp = a, b })
                .Join(timeframes, a => a.repAbsGrp.repAbs.abs.TimeframeOrderNo, q => q.Order,
                (a, q) => new { repTt = a, q = q })
                .Where(q => q.q.YardDutySessionId.HasValue)
                .Join(baseData.YardDutySessions, a => a.q.YardDutySessionId, ap => ap.ID,
                (a, ap) => new { repTf = a, ap = ap })
                .Join(baseData.Days, a => a.repTf.q.DayID, ad => ad.ID, (a, ad) => new { repYd = a, ad = ad })
                .GroupJoin(calAct, a => new { TimeframeID = a.repYd.repTf.repTt.repAbsGrp.repAbs.abs.CalendarActivityTimeframeID.GetValueOrDefault(-1), TeacherID = a.repYd.repTf.repTt.repAbsGrp.repAbs.abs.CalendarActivityTeacherID.GetValueOrDefault(-1) },
                e => new { TimeframeID = e.tf.ID, TeacherID = e.tchr.ID }, (a, e_gp) => new { repDay = a, e_gp = e_gp })
                .SelectMany(a => a.e_gp.DefaultIfEmpty(), (a, e) => new { repDayGrp = a, e })
                .GroupJoin(teachrData.LessonCancellations, a => new { a.repDayGrp.repDay.repYd.repTf.repTt.repAbsGrp.repAbs.rep.GroupRowID, TimeframeOrderNo = a.repDayGrp.repDay.repYd.repTf.q.Order, a.repDayGrp.repDay.repYd.repTf.repTt.repAbsGrp.repAbs.abs.Date },
                  f => new { f.GroupRowID, f.TimeframeOrderNo, f.Date }, (a, f_gp) => new { repCal = a, f_gp = f_gp }).SelectMany(a => a.f_gp.DefaultIfEmpty(), (a, f) => new { repCalGrp = a, f })
                .Where(a => a.f == null)
                .OrderBy(a => a.repCalGrp.repCal.repDayGrp.repDay.repYd.repTf.repTt.repAbsGrp.repAbs.abs.Date)
                .Select(a =>
                {
                    // Multiplier that turns a class count into minutes.
                    int MinutesPerClass = 100;
                    var dayRow = a.repCalGrp.repCal.repDayGrp.repDay;
                    var sessionRow = dayRow.repYd;
                    var tfRow = sessionRow.repTf;
                    var rep = tfRow.repTt.repAbsGrp.repAbs.rep;
                    var abs = tfRow.repTt.repAbsGrp.repAbs.abs;
                    var cal = a.repCalGrp.repCal.e;
                    // ******* Replacament
                    var Date = abs.Date.ToString(dateFormat);

                    var Day = dayRow.ad.Order;
                    var DayDescription = dayRow.ad.Code;
                    // One-based position of this timeframe's order among the orders of all
                    // yard-duty timeframes. For example, with orders 3, 7 and 12 and this order 7,
                    // IndexOf gives 1, so DayPeriod is 2. If no order matches, IndexOf gives -1,
                    // which yields 0.
                    var DayPeriod = timeframes.Where(j => j.YardDutySessionId.HasValue).OrderBy(j => j.Order).Select(k => k.Order).ToList().IndexOf(tfRow.q.Order) + 1;
                    var PeriodCode = sessionRow.ap.Code;
                    var PeriodDescription = sessionRow.ap.Code;
                    // Written as the text "TRUE" or "FALSE" rather than a boolean.
                    var Precedence = sessionRow.ap.Precedes ? "TRUE" : "FALSE";
                    var PeriodNumber = sessionRow.ap.SessionNo;
                    var AbsentTeacherNameCode = abs.TeacherCode;
                    var ReplacementTeacherNameCode = rep.ReplacementTeacherCode;
                    // Load scaled by 100 to express minutes.
                    var TimeInMinutesReplaced = rep.Load * 100;
                    // When the replacement is marked edited and has an edited count, that count
                    // wins; in every other case the original count is used.
                    var RequiredPayment = rep.Editted ? rep.CountEdit.HasValue ? rep.CountEdit : rep.Count :
                             rep.Count;
                    // Stays null when no count is available. A count of 1.5 gives 150 minutes.
                    var ReqdPayMins = RequiredPayment.HasValue ? RequiredPayment.GetValueOrDefault() * MinutesPerClass : (decimal?)null;
                    var TimeInMinutesLieu = rep.InLieu * 100;
                    var Notes = rep.Notes;
                    // Because && binds tighter than ?:, the activity code is used only when a
                    // calendar row matched, its activity type is 1 and the teacher is additional;
                    // otherwise this is an empty string.
                    var DoNotPay = cal != null && cal.act.ActivityType == 1
                                   && cal.tchr.Additional ? cal.act.Code : "";

                    // Anonymous types compare by all property values, so the Distinct that follows
                    // merges rows duplicated by multiple left-join matches. The earlier date
                    // ordering is kept because Distinct preserves first-seen order.
                    return new
                    {
                        Date,
                        Day,
                        DayDescription,
                        DayPeriod,
                        PeriodCode,
                        PeriodDescription,
                        Precedence,
                        PeriodNumber,
                        AbsentTeacherNameCode,
                        ReplacementTeacherNameCode,
                        TimeInMinutesReplaced,
                        ReqdPayMins,
                        TimeInMinutesLieu,
                        Notes,
                        DoNotPay
                    };
                })
                .Distinct();
            // Exposes the in-memory results as a queryable, returned through the non-generic
            // IEnumerable signature.
            return cls.AsQueryable();
        }
    }
}
