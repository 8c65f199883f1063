/*
 * Builds a numbered table of the student activities held on a given date, pairing each with its
 * teachers and rooms. Activities are joined by day to teachers and timeframes, then left-joined to
 * teacher details and rooms. The result is filtered to type 1 on the date, ordered, de-duplicated
 * and numbered.
 */
using AutoMapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static IEnumerable GetTodayStudentActivitiesTeacherRoom(
            DateTime date,
            IEnumerable<TimeframeArchive> timeframes,
            BaseArchiveData baseData,
            CalendarActivityBundle calActData,
            BaseTeacherDOData teacherData,
            BaseRoomDOData roomDOFData,
            IEnumerable<TeacherDetail> teacherList,
            IEnumerable<EmergencyTeacher> emTeachList
            )
        {
            // The Select lambda captures this counter and advances it as rows are enumerated, so
            // the first enumeration numbers rows from 1.
            int row = 1;

            // Teachers and timeframes are inner joins, so a day lacking either yields no rows.
            // Teacher details and rooms are left joins, so a missing match leaves an empty code.
            // Timeframe fields are never selected, so a day with two timeframes produces identical
            // rows.
            var source = from a in calActData.CalendarActivities
                         join b in calActData.CalendarActivityDays on a.ID equals b.CalendarActivityID
                         join c in calActData.CalendarActivityTeachers on b.ID equals c.CalendarActivityDayID
                         join d in calActData.CalendarActivityTimeframes on b.ID equals d.CalendarActivityDayID
                         join e in teacherList on c.TeacherCode equals e.Code into teacherJoin
                         from e in teacherJoin.DefaultIfEmpty()
                         join f in calActData.CalendarActivityRooms on b.ID equals f.CalendarActivityDayID into fileteredRooms
                         from f in fileteredRooms.DefaultIfEmpty()
                         join g in baseData.Rooms on f?.RoomCode equals g.Code into newData
                         from g in newData.DefaultIfEmpty()
                         where a.ActivityType == 1 &&//is student activity
                            b.Date.Date == date.Date
                         orderby
                             a.Order,
                             e?.Code
                         select new { 
                             Activity_Code = a.Code,
                             Teacher_Code = e?.Code ?? "",
                             Room_Code = g?.Code ?? "",
                             Teacher_Guid = AddCurlyBraces(e?.TeacherKey ?? Guid.Empty),
                             Activity_Guid = AddCurlyBraces(a.CalendarActivityData.CalendarActivityKey ?? Guid.Empty)
                             
                         };
            // Distinct compares the anonymous rows field by field. For example, one teacher with
            // two timeframes collapses to a single row.
            var table = source.Distinct().Select(a =>
            {
                return new
                {
                   Row = row++,
                   Activity_Code =a.Activity_Code,
                   Teacher_Code = a.Teacher_Code,
                   Room_Code = a.Room_Code,
                   Teacher_Guid = a.Teacher_Guid,
                   Activity_Guid = a.Activity_Guid
                };

            });
            // The table is returned unevaluated, so the query and numbering run only when the
            // caller enumerates it.
            return table;
        }
    }
}
