/*
 * Builds a date-ordered list of teacher replacement rows from archive data that is already in
 * memory. It keeps replacements that are not obsolete, name a replacement teacher and are still
 * required, and pairs each one with its absence. Optional data is left-joined onto each pair:
 * teacher records, lesson digests, calendar activities, cancellations and any replacement it
 * duplicates. The timeframe, period and day joins are inner joins, so a pair with no match there
 * is dropped. Each row is flattened into report columns, and identical rows are collapsed before
 * the sequence is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Fido2NetLib;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using ITfoxtec.Identity.Saml2;
using Newtonsoft.Json;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Text.Json;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging.Abstractions;
using SelteRia.Model.TDArchive;
using SelteRia.Model.Daily;


namespace SelteRia.Business
{
    public partial class SystemIO
    {

        /// <summary>
        /// The result is an untyped sequence of anonymous objects, so callers must read columns by
        /// property name. dateFormat is applied only to the absence date in the first column.
        /// </summary>
        private static IEnumerable GetTeacherPeriodReplacements(int calendarId, BaseArchiveData baseData, IEnumerable<TimeframeArchive> timeframes, CalendarActivityBundle calActData, IEnumerable<TeacherDetail> teachrList, BaseTeacherDOData teachrData, IEnumerable<EmergencyTeacher> emTeacher, BaseRoomDOData roomDOData, IEnumerable<TimetableData> timetables, IEnumerable<LessonDigest> digestData, string dateFormat)
        {
            // Inner join: a replacement whose TeacherAbsenceID matches no absence yields nothing.
            var allReplacementData = from rep in teachrData.TeacherReplacements
                                     join abs in teachrData.TeacherAbsences on rep.TeacherAbsenceID equals abs.ID
                                     where rep.Obsolete == false && !string.IsNullOrEmpty(rep.ReplacementTeacherCode) && rep.NotRequired == false
                                     select new { rep, abs };

            // Materialised once because it is enumerated twice, as the main source below and again
            // in the self-join that finds duplicated replacements.
            var teacherReplacements = allReplacementData.Select(a => new { Replacememt = a.rep, Absence = a.abs }).ToList();

            // Anonymous-type keys treat null as equal to null. The duplicate-digest join below
            // uses a null teacher code when there is no duplicate, so dropping null-coded digests
            // stops that key from matching anything.
            digestData = digestData.Where(x => x.TeacherCode != null).ToArray();

            // Activity, day, timeframe and teacher are inner-joined; rooms are left-joined. There
            // is one entry per timeframe, teacher and room combination, so a day with two rooms
            // gives two entries for each timeframe and teacher.
            var teacherLessons = calActData.CalendarActivities.
                    Join(calActData.CalendarActivityDays, a => a.ID, b => b.CalendarActivityID, (a, b) => new { a, b }).
                    Join(calActData.CalendarActivityTimeframes, a => a.b.ID, c => c.CalendarActivityDayID, (a, c) => new { a, c }).
                    Join(calActData.CalendarActivityTeachers, a => a.a.b.ID, d => d.CalendarActivityDayID, (a, d) => new { a, d }).
                    GroupJoin(calActData.CalendarActivityRooms, a => a.a.a.b.ID, e => e.CalendarActivityDayID, (a, e) => new { a, e }).SelectMany(a => a.e.DefaultIfEmpty(), (a, e) => new { tf = a.a.a.c, tchr = a.a.d, room = e, act = a.a.a.a.a, day = a.a.a.a.b }).ToList();

            // Null absence calendar IDs become -1 so they match no lesson, and a null duplicate ID
            // becomes -1 so it matches no replacement. If several timeframes share the absence's
            // order number, each one produces its own row.
            var allRows = (from a in teacherReplacements
                           join c in teachrList
                           on a.Replacememt.ReplacementTeacherCode equals c.Code into c_gp
                           from c in c_gp.DefaultIfEmpty()

                           join d in emTeacher
                           on a.Replacememt.ReplacementTeacherCode equals d.Code into d_gp
                           from d in d_gp.DefaultIfEmpty()

                           join e in teachrList
                           on a.Absence.TeacherCode equals e.Code into e_gp
                           from e in e_gp.DefaultIfEmpty()
                           select new { rep = a.Replacememt, abs = a.Absence, teacher = e }
                           into a

                           join d in digestData
                           on new { a.rep.GroupRowID, TimeframeOrderNo = (int?)a.abs.TimeframeOrderNo, Date = (DateTime?)a.abs.Date, a.abs.TeacherCode }
                           equals new { d.GroupRowID, TimeframeOrderNo = d.TimeframeOrderNo, Date = (DateTime?)d.Date, d.TeacherCode } into d2
                           from d in d2.DefaultIfEmpty()

                           join q in timeframes.Where(x => x.PeriodId != null)
                           on a.abs.TimeframeOrderNo equals q.Order

                           join ap in baseData.Periods
                           on q.PeriodId equals ap.ID

                           join ad in baseData.Days
                           on q.DayID equals ad.ID

                           join e in teacherLessons
                           on new { CalendarActivityTimeframeID = a.abs.CalendarActivityTimeframeID ?? -1, CalendarActivityTeacherID = a.abs.CalendarActivityTeacherID ?? -1 } equals new
                           { CalendarActivityTimeframeID = e.tf.ID, CalendarActivityTeacherID = e.tchr.ID } into e_gp
                           from e in e_gp.DefaultIfEmpty()

                           join f in teachrData.LessonCancellations
                           on new { a.rep.GroupRowID, a.abs.TimeframeOrderNo, a.abs.Date } equals new { f.GroupRowID, f.TimeframeOrderNo, f.Date } into f2
                           from f in f2.DefaultIfEmpty()

                           join dr in teacherReplacements
                           on a.rep?.DuplicateTeacherReplacementID ?? -1 equals dr.Replacememt.ID into dr2
                           from dr in dr2.DefaultIfEmpty()

                           join dd in digestData
                           on new { GroupRowID = a.rep.GroupRowID ?? "Invalid", TimeframeOrderNo = a.abs?.TimeframeOrderNo, Date = a?.abs.Date, TeacherCode = dr?.Replacememt?.ReplacementTeacherCode }
                           equals new { dd.GroupRowID, TimeframeOrderNo = dd.TimeframeOrderNo, Date = (DateTime?)dd.Date, dd.TeacherCode } into dd2
                           from dd in dd2.DefaultIfEmpty()

                           orderby a.abs.Date
                           select new
                           {
                               // When a duplicated replacement exists, RollClass, ClassCode and
                               // Teacher come from its digest and teacher; otherwise they come
                               // from the absent teacher's digest. ClassCode falls back to the
                               // activity code, except for ActivityType 1 or when there is no
                               // activity. Scaled values: a Load of 0.5 becomes 50. Frequency uses
                               // CountEdit only when Editted is true and CountEdit is non-null.
                               // RoomShare is the activity code only for ActivityType 1 when the
                               // teacher or room is marked Additional.
                               ID1 = a.abs.Date.ToString(dateFormat),
                               ID2 = ad.Order,
                               DayCode = ad.Code,
                               ID3 = ap.Order,
                               TimeframeCode = ap.Code,
                               RollClass = dr == null ? d?.RollClassCode ?? "" : dd?.RollClassCode,
                               ClassCode = (dr == null ? d == null || d.ClassCode == null ? e == null || e.act.ActivityType == 1 ? "" : e.act.Code : d.ClassCode : dd == null || dd.ClassCode == null ? e == null || e.act.ActivityType == 1 ? "" : e.act.Code : dd.ClassCode),
                               Teacher = dr == null ? a.abs.TeacherCode : dr.Replacememt?.ReplacementTeacherCode,
                               ReplacementCode = a.rep.ReplacementTeacherCode,
                               LearningTasks = a.rep.Load * 100,
                               Frequency = (a.rep.Editted == false ? a.rep.Count : a.rep.CountEdit ?? (decimal?)a.rep.Count) * 100,
                               RoomLoad = a.rep.InLieu * 100,
                               RepNotes = a.rep.Notes,
                               RoomShare = e == null || e.act.ActivityType != 1 || !e.tchr.Additional && !(e.room?.Additional ?? false) ? "" : e.act.Code,
                               DuplicateReplacement = a.rep.DuplicateTeacherReplacementID == null ? "FALSE" : "TRUE",
                               RoomCode = d?.RoomCode ?? ""
                           }).Distinct();

            // The query is deferred, so every enumeration reruns all joins. Distinct compares rows
            // by every property value.
            return allRows.AsQueryable();
        }

    }

}
