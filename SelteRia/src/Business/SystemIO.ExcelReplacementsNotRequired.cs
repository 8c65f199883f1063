/*
 * Turns teacher absences whose replacement was marked not required into flat rows for an Excel
 * export. Each replacement is paired with its absence and placed on the timetable grid through the
 * timeframe, period and day lists. It is then matched, where possible, to a timetable lesson and a
 * calendar activity. Lessons cancelled on the same date drop out, and the rows are sorted by
 * absence date with duplicate rows removed.
 */
using System;
using System.Data;
using System.IO.Compression;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using SelteRia.Model;
using SelteRia.Model.TDArchive;
using SelteRia.Model.Daily;
using SelteRia.Model.Users;
using System.Text.Json;
using AutoMapper;
using ZenvaFen;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using System.Net.Mail;
using HtmlAgilityPack;
using System.Text.Json.Serialization;
using System.Collections.Concurrent;
using System.Text.Json.Serialization.Metadata;

namespace SelteRia.Business
{
    public partial class SystemIO
    {

        /// <summary>
        /// dateFormat is the format string for each absence date. Absences with no timeframe that
        /// has a period, or whose period or day is missing from baseData, produce no row, because
        /// those joins are inner joins.
        /// </summary>
        private static System.Collections.IEnumerable GetExcelTeacherPeriodReplacementsNotRequired(BaseArchiveData baseData, IEnumerable<TimeframeArchive> timeframes, CalendarActivityBundle calActData, IEnumerable<TeacherDetail> teachrList, BaseTeacherDOData teachrData, IEnumerable<EmergencyTeacher> emTeacher, BaseRoomDOData roomDOData, IEnumerable<TimetableData> timetables, string dateFormat)
        {
            // 1. Pull all non-obsolete replacements marked as NotRequired
            var noReplRight = (from a in teachrData.TeacherReplacements
                               join b in teachrData.TeacherAbsences
                                   on a.TeacherAbsenceID equals b.ID
                               where !a.Obsolete
                                  && string.IsNullOrEmpty(a.ReplacementTeacherCode)
                                  && a.NotRequired
                               select new { Replacememt = a, Absence = b })
                             .ToList();


            // 2. Build a list of teacher‐calendar rows:
            var clnds = (
                from a in calActData.CalendarActivities
                join b in calActData.CalendarActivityDays
                    on a.ID equals b.CalendarActivityID
                join c in calActData.CalendarActivityTimeframes
                    on b.ID equals c.CalendarActivityDayID
                join d in calActData.CalendarActivityTeachers
                    on b.ID equals d.CalendarActivityDayID
                // left‐join rooms (so we still get every teacher even if no room link)
                join e1 in calActData.CalendarActivityRooms
                    on b.ID equals e1.CalendarActivityDayID
                    into e_gp
                from e in e_gp.DefaultIfEmpty()
                select new
                {
                    // A day linked to several rooms yields one row per room for each teacher and
                    // timeframe. A single absence can therefore match several calendar rows, and
                    // the final Distinct merges them when their projected columns agree.
                    act = a,
                    b, // this is the CalendarActivityDay
                    tf = c, // this is the CalendarActivityTimeframe
                    tchr = d, // this is the CalendarActivityTeacher
                    room = e  // may be null if no room assigned
                }
            )
            .ToList();

            // Scales Load, Count and InLieu for the export, so a Count of 2 is written as 200.
            const int multiplier = 100;

            // The inner query keeps each replacement with its absence, and none of its teacher
            // lookups reaches the final columns. An absence with no calendar timeframe or teacher
            // ID uses -1 for that key, so it finds a calendar row only if one has ID -1; otherwise
            // e stays null. The left join on lesson cancellations followed by where f == null
            // drops the row whenever a lesson is cancelled for the same group row, timeframe order
            // and date.
            var timtblDetails = (from a in (from a in noReplRight
                                            join c in teachrList on a.Replacememt.ReplacementTeacherCode equals c.Code into c_gp
                                            from c in c_gp.DefaultIfEmpty()
                                            join d in emTeacher on a.Replacememt.ReplacementTeacherCode equals d.Code into d_gp
                                            from d in d_gp.DefaultIfEmpty()
                                            join e in teachrList on a.Absence.TeacherCode equals e.Code into e_gp
                                            from e in e_gp.DefaultIfEmpty()
                                            select new { rep = a.Replacememt, abs = a.Absence, absTchr = e })
                                 join b in timetables
                                     on new { a.rep.GroupRowID, a.abs.TimeframeOrderNo } equals new { b.GroupRowID, b.TimeframeOrderNo }
                                     into b_gp
                                 from b in b_gp.DefaultIfEmpty()
                                 join q in timeframes.Where(x => x.PeriodId.HasValue) on a.abs.TimeframeOrderNo equals q.Order
                                 join ap in baseData.Periods on q.PeriodId equals ap.ID
                                 join ad in baseData.Days on q.DayID equals ad.ID
                                 join e in clnds
                                     on new { TimeframeID = a.abs.CalendarActivityTimeframeID.GetValueOrDefault(-1), TeacherID = a.abs.CalendarActivityTeacherID.GetValueOrDefault(-1) } equals new { TimeframeID = e.tf.ID, TeacherID = e.tchr.ID }
                                     into e_gp
                                 from e in e_gp.DefaultIfEmpty()
                                 join f in teachrData.LessonCancellations
                                     on new { a.rep.GroupRowID, a.abs.TimeframeOrderNo, a.abs.Date } equals new { f.GroupRowID, f.TimeframeOrderNo, f.Date }
                                     into f2
                                 from f in f2.DefaultIfEmpty()
                                 where f == null
                                 orderby a.abs.Date
                                 select new
                                 {
                                     // The ordering uses the raw date, so this formatting does not
                                     // affect it. Relief and Activity share one test. For a
                                     // calendar activity of type 1 whose teacher or room link is
                                     // flagged Additional, Relief is blank and Activity holds the
                                     // activity code. Otherwise Relief is the absent teacher's
                                     // code and Activity is blank. Count uses CountEdit only when
                                     // the replacement is edited and CountEdit has a value.
                                     Date = a.abs.Date.ToString(dateFormat),
                                     DayOrder = ad.Order,
                                     DayDescr = ad.Code,
                                     PeriodOrder = ap.Order,
                                     PeriodDescr = ap.Code,
                                     RollClass = b != null && b.RollClass != null ? b.RollClass.Code : "",
                                     Subject = b != null ? b.ClassCode : (e != null && e.act.ActivityType != 1 ? e.act.Code : ""),
                                     Relief = e != null && e.act.ActivityType == 1 && (e.tchr.Additional || (e.room?.Additional ?? false)) ? "" : a.abs.TeacherCode,
                                     Load = a.rep.Load * multiplier,
                                     Count = (a.rep.Editted ? (a.rep.CountEdit.HasValue ? a.rep.CountEdit : a.rep.Count) : a.rep.Count) * multiplier,
                                     InLieu = a.rep.InLieu * multiplier,
                                     Notes = a.rep.Notes,
                                     Activity = (e != null && e.act.ActivityType == 1 && (e.tchr.Additional || (e.room?.Additional ?? false)) ? e.act.Code : ""),
                                     Duplication = a.rep.DuplicateTeacherReplacementID.HasValue ? "TRUE" : "FALSE",
                                     Room = b?.RoomCode ?? "",
                                 })
                             .Distinct()
                             .AsQueryable();


            // The query is deferred, so it runs each time the caller enumerates the result, over
            // the lists captured here.
            return timtblDetails;
        }

    }
}
