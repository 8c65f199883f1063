/*
 * Builds flat, row-shaped LINQ queries over archived timetable and daily-organisation data,
 * covering cancelled lessons, cancelled yard duties, course details, day names, available
 * emergency teachers and emergency-teacher replacement lessons. Each method chains inner joins
 * from a daily record through its timetable, yard duty, timeframe, period or day tables and
 * projects anonymous objects returned as non-generic IEnumerable. Every join is inner, so a record
 * with no match at any step is dropped silently. Queries are deferred and run only when the caller
 * enumerates them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml;
using SelteRia.Model.TDArchive;
using SelteRia.Model.Daily;
using System.IO.Compression;
using Microsoft.Extensions.Primitives;
using System.Xml.Serialization;
using static SelteRia.Business.SystemIO;
using System.Security.AccessControl;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// Gives one row per cancelled lesson that matches a timetable entry on both timeframe
        /// order number and group row, then a timeframe, then a period.
        /// </summary>
        private static IEnumerable GetV8NCanLess(DateTime date, IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, BaseTeacherDOData teacherData, IEnumerable<TimetableData> timetables)
        {
            var v7nbef = from a in teacherData.LessonCancellations
                         join b in timetables
                            on new { Orderd = a.TimeframeOrderNo, Group = a.GroupRowID } equals new { Orderd = b.TimeframeOrderNo, Group = b.GroupRowID }
                         select new
                         {
                             a,
                             b
                         };
            var v7nc = from a in v7nbef
                       join c in timeframes on a.a.TimeframeOrderNo equals c.Order
                       select new { a, c };
            // The Periods join contributes no columns; it only drops rows whose timeframe period
            // is missing and would repeat rows if several periods shared an ID.
            return from a in v7nc
                      join d in baseData.Periods on a.c.PeriodId equals d.ID
                      select new
                      {
                          // Order comes from the timeframe, whereas the yard-duty query below
                          // takes Order from the period.
                          Order = a.c.Order,
                          RollClass = a.a.b.RollClass.Code,
                          Teacher = a.a.b.Teacher.Code,
                          ClassCode = a.a.b.ClassCode,
                          RoomCode = a.a.b.RoomCode
                      };
        }
        /// <summary>
        /// Gives one row per cancelled yard duty, matched to a scheduled duty by timeframe order
        /// number and teacher code, then to its session and that session's period.
        /// </summary>
        private static IEnumerable GetV8NCanYD(DateTime date, IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, BaseTeacherDOData teacherData, IEnumerable<YardDutyData> yardDuties)
        {
            var v7nbef = from a in teacherData.YardDutyCancellations
                         join b in yardDuties
                            on new { Orderd = a.TimeframeOrderNo, a.TeacherCode } equals new { Orderd = b.TimeframeOrderNo, TeacherCode = b.Teacher.Code }
                         select new
                         {
                             a,
                             b
                         };
            var v7nc = from a in v7nbef
                       join c in baseData.YardDutySessions on a.b.YardDutySessionId equals c.ID
                       select new { a, c };
            return from a in v7nc
                      join d in baseData.Periods on a.c.PeriodID equals d.ID
                      select new
                      {
                          // Order here is the period's order, not the timeframe's, so the two
                          // cancellation lists number their rows differently.
                          Order = d.Order,
                          Teacher = a.a.b.Teacher.Code,
                          AreasNo = a.a.b.AreaNo,
                          Precedes = a.c.Precedes,
                          SessionNo = a.c.SessionNo
                      };
        }

        private static IEnumerable GetV8NCorsDet(BaseArchiveData baseData)
        {
            // Goes from class to course to class group to roll class, yielding the roll-class and
            // class-code pairs that are linked through any course.
            var v7 = from a in (from a in baseData.Classes
                                join b in baseData.Courses on a.ID equals b.ClassID
                                select new { a, b })
                     join c in baseData.ClassGroups on a.b.ClassGroupID equals c.ID
                     select new { a, c };
            var v8 = from a in v7
                     join d in baseData.RollClasses on a.c.RollClassID equals d.ID
                     select new
                     {
                         RollClass = d.Code,
                         Cors = a.a.a.Code,
                         LSP = ""
                     };
            // Anonymous types compare by property values, so Distinct collapses a pair reached
            // through several courses or groups into one row.
            return v8.Distinct();
        }
        private static IEnumerable GetV8NDayNames(BaseArchiveData baseData)
        {
            return from a in baseData.Days select new { Code = a.Code, Desc = a.Name };
        }
        private static IEnumerable GetV8NETeacCF(DateTime date, BaseEmergencyTeacherDOData emTeachData, IEnumerable<EmergencyTeacher> emTeachList)
        {
            // Compares calendar dates only, so an availability at any time on the given day
            // counts, and a teacher marked unavailable is excluded.
            var v7nc = from a in emTeachList
                       join b in emTeachData.EmergencyTeacherAvailabilities on a.ID equals b.EmergencyTeacherID
                       where b.Date.Date == date.Date.Date && b.IsAvailable
                       select new { a, b };
            // Name is last name, a space, then first name, so a teacher with last name Smith and
            // first name Ann becomes "Smith Ann"; Email and Mobile are fixed "0" strings.
            var v8n = from a in v7nc select new { Code = a.a.Code, Name = a.a.LastName + " " + a.a.FirstName, Email = "0", Mobile = "0" };
            return v8n.Distinct();
        }
        private static IEnumerable GetV8NETRTimeT(DateTime date, BaseArchiveData baseData, BaseTeacherDOData teacherData, IEnumerable<EmergencyTeacher> emTeachList, IEnumerable<TimetableData> timetables)
        {
            // Pairs each absence with its replacements, then finds the timetable entry using the
            // absence's timeframe order number and the replacement's group row.
            var v7 = from a in (from a in (from a in teacherData.TeacherAbsences
                                           join b in teacherData.TeacherReplacements on a.ID equals b.TeacherAbsenceID
                                           select new { a, b })
                                join c in timetables on new { Order = a.a.TimeframeOrderNo, a.b.GroupRowID } equals new
                                {
                                    Order = c.TimeframeOrderNo,
                                    GroupRowID = c.GroupRowID
                                }
                                select new { a, c })
                     join b in emTeachList on a.a.b.ReplacementTeacherCode equals b.Code
                     select new { a, c = b };

            // The period and day joins supply the day and period ordering numbers; a timetable
            // entry whose period or day is missing drops out.
            return from a in v7
                     join d in baseData.Periods on a.a.c.PeriodId equals d.ID
                     join e in baseData.Days on d.DayID equals e.ID
                     select new
                     {
                         Emp = a.c.Code,
                         Room = a.a.c.RoomCode,
                         DayOrd = e.Order,
                         PrdOrd = d.Order,
                         RClass = a.a.c.RollClass.Code,
                         Cors = a.a.c.ClassCode
                     };
        }
    }
}
