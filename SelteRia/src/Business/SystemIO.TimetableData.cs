/*
 * Builds the daily timetable rows for a set of timeframes by joining the archived timetable with
 * teacher absences, replacement teachers, room replacements, room availabilities and course roll
 * classes. Each lesson is keyed by timeframe order and group row, and that key links it to teacher
 * and room replacements. Each row keeps both the timetabled teacher and room and the ones actually
 * in use.
 */
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelteRia.Model.TDArchive;
using SelteRia.Model.Daily;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        private static IEnumerable<TimetableData> GetTimetableData(IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, BaseTeacherDOData teacherData, BaseRoomDOData roomDOFData, IEnumerable<TeacherDetail> teacherList, IEnumerable<EmergencyTeacher> emTeachList)
        {
            // Replacement teachers, taken from the teacher list or the emergency teachers
            var emergencyTeacherReplacements = from a in teacherData.TeacherAbsences
                                               join b in teacherData.TeacherReplacements on a.ID equals b.TeacherAbsenceID
                                               join c in teacherList on b.ReplacementTeacherCode equals c.Code into c2
                                               from c in c2.DefaultIfEmpty()
                                               join d in emTeachList on b.ReplacementTeacherCode equals d.Code into d2
                                               from d in d2.DefaultIfEmpty()
                                               where c != null || d != null
                                               select new
                                               {
                                                   // Teacher fields are chosen one by one, preferring
                                                   // the emergency teacher over the teacher list, so a
                                                   // code found in both lists takes its names from the
                                                   // emergency entry.
                                                   a.TimeframeOrderNo,
                                                   b.GroupRowID,
                                                   Teacher = new TeacherDetail { Code = d?.Code ?? c?.Code, FirstName = d?.FirstName ?? c?.FirstName, LastName = d?.LastName ?? c?.LastName },
                                                   a.Date
                                               };

            // Unlike the query above, this keeps absences whose replacement code matches neither
            // list, so a row can carry an AbsenceDate while Teacher falls back to the timetabled
            // teacher.
            var teacherAbsences = from a in teacherData.TeacherAbsences
                                  join b in teacherData.TeacherReplacements on a.ID equals b.TeacherAbsenceID
                                  select new { a.TimeframeOrderNo, b.GroupRowID, a.Date };

            // Room replacements that are not duplicates of another replacement
            var roomReplacements = from a in roomDOFData.RoomAvailabilities
                                   join b in roomDOFData.RoomReplacements.Where(x => !x.DuplicateRoomReplacementID.HasValue) on a.ID equals b.RoomAvailabilityID
                                   join c in baseData.Rooms on b.ReplacementRoomCode equals c.Code into c2
                                   from c in c2.DefaultIfEmpty()
                                   select new { a.TimeframeOrderNo, b.GroupRowID, Room = c, a.Date };

            // Inner joins here drop any course without a class group or roll class; a match on
            // class and group row later fills CourseGroupRowId.
            var courseRollClasses = from a in baseData.Courses
                                    join b in baseData.ClassGroups on a.ClassGroupID equals b.ID
                                    join c in baseData.RollClasses on b.RollClassID equals c.ID
                                    select new { a.ClassID, a.GroupRowID, RollClass = c };

            // Timetable rows are kept only when their period is in the given timeframes and their
            // teacher matches a teacher list entry by ArchiveTeacherID; classes, periods, days and
            // roll classes are also inner joins. Replacements are left joins on timeframe order
            // and group row, without the date, so each matching absence or room replacement yields
            // its own row. The availability join uses the timetabled room code and the room
            // replacement date; with no room replacement the date key is DateTime.MinValue plus
            // one day, so it matches only an availability stored with that date.
            var dt1 = from a in baseData.Timetables
                      join b in timeframes on a.PeriodID equals b.PeriodId
                      join c in teacherList on a.TeacherID equals c.ArchiveTeacherID
                      join d in emergencyTeacherReplacements on new { b.Order, a.GroupRowID } equals new { Order = d.TimeframeOrderNo, d.GroupRowID } into d2
                      from d in d2.DefaultIfEmpty()
                      join abs in teacherAbsences on new { b.Order, a.GroupRowID } equals new { Order = abs.TimeframeOrderNo, abs.GroupRowID } into abs2
                      from abs in abs2.DefaultIfEmpty()
                      join e in baseData.Rooms on a.RoomID equals e.ID into e2
                      from e in e2.DefaultIfEmpty()
                      join f in roomReplacements on new { b.Order, a.GroupRowID } equals new { Order = f.TimeframeOrderNo, f.GroupRowID } into f2
                      from f in f2.DefaultIfEmpty()
                      join g in courseRollClasses on new { a.ClassID, a.GroupRowID } equals new { g.ClassID, g.GroupRowID } into g2
                      from g in g2.DefaultIfEmpty()
                      join h in baseData.Classes on a.ClassID equals h.ID
                      join i in baseData.Periods on a.PeriodID equals i.ID
                      join j in baseData.Days on i.DayID equals j.ID
                      join k in roomDOFData.RoomAvailabilities on new { b.Order, Code = e?.Code, Date = f?.Date ?? DateTime.MinValue.AddDays(1d) } equals new { Order = k.TimeframeOrderNo, Code = k.RoomCode, k.Date } into k2
                      from k in k2.DefaultIfEmpty()
                      join l in baseData.RollClasses on a.RollClassID equals l.ID
                      select new TimetableData
                      {
                          // Teacher and RoomCode are the replacement when there is one, otherwise
                          // the timetabled teacher and room, which are also kept apart.
                          TimetableID = a.ID,
                          Teacher = d?.Teacher ?? c,
                          TimetabledTeacher = c,
                          TimeframeOrderNo = b.Order,
                          PeriodId = a.PeriodID,
                          PeriodNo = i.Number,
                          DayNo = j.Order,
                          ClassCode = h.Code,
                          GroupRowID = a.GroupRowID,
                          RollClass = l,
                          RoomCode = f?.Room?.Code ?? e?.Code,
                          ReplacementRoom = f?.Room?.Code,
                          TimetabledRoomCode = e?.Code,
                          CourseGroupRowId = g?.GroupRowID,
                          AbsenceDate = abs?.Date,
                          AvailabilityDate = k?.Date,
                      };
            // Distinct removes repeats only as far as TimetableData's equality allows, and ToArray
            // runs the whole query once so callers don't repeat the joins.
            return dt1.Distinct().ToArray();
        }
    }
}
