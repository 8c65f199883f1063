/*
 * Builds yard duty replacement rows for export. Each live teacher replacement that names a
 * replacement teacher is paired with its absence. The pair is then matched to a yard-duty
 * timeframe, session, period and day, and dropped if a lesson cancellation shares its group,
 * timeframe order and date. Calendar activity data is flattened first, so a replacement linked to
 * a student activity can carry that activity's code. Rows are ordered by absence date, have load,
 * count and in-lieu values multiplied by 100, and are deduplicated before being returned.
 */
using Microsoft.WindowsAzure.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection.Emit;
using System.Web;
using SelteRia.Model.TDArchive;
using Microsoft.Data.SqlClient;
using ZenvaFen;
using Microsoft.WindowsAzure.Storage.Table;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using System.Text.Json;
using Azure.Messaging.ServiceBus;
using Azure;
using Microsoft.WindowsAzure.Storage.Blob;
using OfficeOpenXml;
using System.Data.Common;
using SelteRia.Model.Daily;
using System.Data;

namespace SelteRia.Business
{
	public partial class SystemIO
	{

        /// <summary>
        /// Callers get a non-generic IEnumerable of anonymous objects, so they can reach its
        /// properties only by reflection or dynamic binding. Only timeframes with a
        /// YardDutySessionId take part. A replacement whose absence timeframe order matches none of
        /// them produces no row.
        /// </summary>
        private static IEnumerable GetTeacherYardDutySessionReplacements(BaseArchiveData baseData, 
                                                                        IEnumerable<TimeframeArchive> timeframes, 
                                                                        CalendarActivityBundle calActData,
                                                                        IEnumerable<TeacherDetail> teachrList,
                                                                        BaseTeacherDOData teachrData,
                                                                        IEnumerable<EmergencyTeacher> emTeacher,
                                                                        BaseRoomDOData roomDOData,
                                                                        IEnumerable<TimetableData> timetables,
                                                                        string dateFormat)
        {
            // The inner join drops replacements whose absence ID is not found. Distinct on the
            // anonymous pair compares both members with their default equality, so it only removes
            // pairs whose replacement and absence are equal by that rule.
            var distinctReplacements = (from a in teachrData.TeacherReplacements
                                       join b in teachrData.TeacherAbsences on a.TeacherAbsenceID equals b.ID
                                       where !a.Obsolete && !string.IsNullOrEmpty(a.ReplacementTeacherCode)
                                       select new { Replacememt = a, Absence = b }).
                                        ToList().Distinct();

            // Gives one row per activity, day, timeframe and teacher combination. For example, a
            // day with 2 timeframes and 3 teachers yields 6 rows. Days with no timeframe or no
            // teacher drop out. Rooms are left-joined, so a day without rooms keeps a row with e
            // null, and a day with several rooms multiplies its rows.
            var ctx = (from act in calActData.CalendarActivities
                       join day in calActData.CalendarActivityDays on act.ID equals day.CalendarActivityID
                       join tf in calActData.CalendarActivityTimeframes on day.ID equals tf.CalendarActivityDayID
                       join tchr in calActData.CalendarActivityTeachers on day.ID equals tchr.CalendarActivityDayID
                       join e1 in calActData.CalendarActivityRooms on day.ID equals e1.CalendarActivityDayID into e_gp
                       from e in e_gp.DefaultIfEmpty()
                       select new { act, day, tf, tchr, e }
                       ).
                       ToList();

            // When the absence's calendar timeframe or teacher ID is null, -1 is used in that
            // slot, so it matches only a ctx row with that ID. Keeping only rows where lc is null
            // excludes cancelled lessons. For count, an edited replacement with CountEdit 2 gives
            // qw 200. An unedited one uses Count, and a null count leaves qw null. activityCode is
            // filled only for a student activity whose teacher row is marked Additional. The final
            // Distinct collapses identical rows, such as those repeated once per room by ctx.
            return (from a in distinctReplacements
                        join c in teachrList on a.Replacememt.ReplacementTeacherCode equals c.Code into c_gp
                        from c in c_gp.DefaultIfEmpty()
                        join d in emTeacher on a.Replacememt.ReplacementTeacherCode equals d.Code into d_gp
                        from d in d_gp.DefaultIfEmpty()
                        join e in teachrList on a.Absence.TeacherCode equals e.Code into e_gp
                        from e in e_gp.DefaultIfEmpty()
                        select new { rep = a.Replacememt, abs = a.Absence, e } into a
                        join g in timetables on new { key1 = a.rep.GroupRowID, key2 = a.abs.TimeframeOrderNo } equals new { key1 = g.GroupRowID, key2 = g.TimeframeOrderNo } into g_gp
                        from g in g_gp.DefaultIfEmpty()
                        join b in timeframes.Where(x => x.YardDutySessionId.HasValue) on a.abs.TimeframeOrderNo equals b.Order
                        join c in baseData.YardDutySessions on b.YardDutySessionId equals c.ID
                        join d in baseData.Periods on c.PeriodID equals d.ID
                        join e in baseData.Days on b.DayID equals e.ID
                        join f0 in ctx on new { tfid = a.abs.CalendarActivityTimeframeID ?? -1, tchrid = a.abs.CalendarActivityTeacherID ?? -1 } equals new { tfid = f0.tf.ID, tchrid = f0.tchr.ID } into f_gp
                        from f in f_gp.DefaultIfEmpty()
                        join lc0 in teachrData.LessonCancellations on new { key1 = a.rep.GroupRowID, key2 = b.Order, key3 = a.abs.Date } equals new { key1 = lc0.GroupRowID, key2 = lc0.TimeframeOrderNo, key3 = lc0.Date } into lc_gp
                        from lc in lc_gp.DefaultIfEmpty()
                        where lc == null
                        orderby a.abs.Date
                        let  w = 100
                        let date = a.abs.Date.ToString(dateFormat)
                        let dayNo = e.Order
                        let dayCode = e.Code
                        let sesNo = d.Order
                        let sesCode = d.Code
                        let YDCode = c.Code
                        let YDPrecedes = c.Precedes ? "TRUE" : "FALSE"
                        let yardDutySessionNo = c.SessionNo
                        let absentTeacherCode = a.abs.TeacherCode
                        let replTeacherCode = a.rep.ReplacementTeacherCode
                        let emw = a.rep.Load * w
                        let count = a.rep.Editted ? (a.rep.CountEdit.HasValue ? a.rep.CountEdit : a.rep.Count) : a.rep.Count
                        let qw = count.HasValue ? count * w : null 
                        let mw = a.rep.InLieu * w
                        let yardDutyAreaCode = a.rep.YardDutyAreaCode ?? ""
                        let notes = a.rep.Notes 
                        let activityCode = f != null && f.act.ActivityType == (int)Base.Utils.CalendarActvityType.StudentActivity && f.tchr.Additional ? f.act.Code : ""
                        select new { date, dayNo, dayCode, sesNo, sesCode, YDCode, YDPrecedes, yardDutySessionNo, absentTeacherCode, replTeacherCode, emw, qw, mw, notes, activityCode, yardDutyAreaCode }).
                        Distinct().
                        AsQueryable();

        }
    }

}
