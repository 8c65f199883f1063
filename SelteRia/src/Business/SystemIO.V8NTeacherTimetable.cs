/*
 * Projects teacher, timetable, unavailability, absence-replacement and yard-duty data into
 * anonymous-typed rows, each returned as a non-generic IEnumerable. Every method is a single
 * static LINQ query with no shared state, so they can be called in any order. The queries are
 * deferred: rows are produced only when the result is enumerated, from the source collections'
 * contents at that time.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net.Http;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        #region V8 Export
        private static IEnumerable GetV8NTeachType(IEnumerable<TeacherDetail> teacherList)
        {
            // Only teachers whose Eligible flag is false appear, each tagged with the fixed Type
            // "C".
            IEnumerable owners = from a in teacherList
                                 where !a.Eligible
                                 select new { Code = a.Code, Type = "C" };
            return owners;
        }
        private static IEnumerable GetV8NTRTimeT(IEnumerable<TimetableData> timetables)
        {
            // Each timetable entry gives exactly one row, so its Teacher and RollClass must be
            // populated for the Code lookups to succeed.
            IEnumerable periods = from a in timetables
                                  select new { TecCode = a.Teacher.Code, RoomCode = a.RoomCode, Day = a.DayNo, Period = a.PeriodNo, Class = a.RollClass.Code, SubjectBoardCode = a.ClassCode };
            return periods;
        }

        private static IEnumerable GetV8NTRTimeTCH(IEnumerable<TimetableData> timetables)
        {
            // Produces the same columns as GetV8NTRTimeT.
            IEnumerable periods = from a in timetables
                                  select new { TecCode = a.Teacher.Code, RoomCode = a.RoomCode, Day = a.DayNo, Period = a.PeriodNo, Class = a.RollClass.Code, SubjectBoardCode = a.ClassCode};
            return periods;
        }

        private static IEnumerable GetV8NUnAvail(DateTime date,BaseArchiveData baseData, BaseTeacherArchiveData baseTcData, IEnumerable<TeacherDetail> teacherList)
        {
            // Inner joins: an unavailability record is dropped when its teacher is not in
            // teacherList or its period or day has no match. Day and Period come from the Order
            // values, not the IDs. Status is "U" only when Unavailable is true and "N" otherwise.
            IEnumerable owners = from a in baseTcData.TeacherUnavailables
                                 join b in teacherList
                                 on a.TeacherID equals b.ArchiveTeacherID
                                 join c in baseData.Periods
                                 on a.PeriodID equals c.ID
                                 join d in baseData.Days
                                 on c.DayID equals d.ID
                                 select new { Status = a.Unavailable == true ? "U" : "N", Code = b.Code, Day= d.Order,Period=c.Order };
            return owners;
        }

        private static IEnumerable GetV8NYarddty(DateTime date,BaseTeacherDOData teacherData, IEnumerable<YardDutyData> yardDuties) 
        {
            // An absence yields a row for each replacement matched by absence ID, then for each
            // yard duty sharing both the timeframe order and the area code. Only absences on
            // date's calendar day count, because the time part is dropped.
            IEnumerable owners = from a in teacherData.TeacherAbsences
                                 join b in teacherData.TeacherReplacements
                                 on a.ID equals b.TeacherAbsenceID
                                 join c in yardDuties
                                 on new { a.TimeframeOrderNo , AreaCode = b.YardDutyAreaCode } equals new { TimeframeOrderNo = c.TimeframeOrderNo, AreaCode = c.AreaCode }
                                 where a.Date.Date == date.Date
                                 select new { TeacherCode = c.Teacher.Code, ClaimCode = a.TeacherCode, Period = c.PeriodNo, AOrB = c.Precedes == true ? "A" : "B", YardDutyTF = c.YardDutySessionName, AreaName = c.AreaName ,AreaNo = c.AreaNo ,AreaPeriod=c.PeriodName};
            return owners;
        }

        private static IEnumerable GetV8NYarDuty(DateTime date, IEnumerable<TimeframeArchive> timeframes, IEnumerable<YardDutyData> yardDuties)
        {
            IEnumerable owners = from a in yardDuties
                                 join b in timeframes
                                 on a.YardDutySessionId equals b.YardDutySessionId
                                 select new
                                 {
                                     YardTF = a.YardDutySessionName,
                                     TeacherCode = a.Teacher.Code,
                                     Day = a.DayNo,
                                     Period = a.PeriodNo,
                                     AorB = a.Precedes == true ? "1" : "0",
                                     Load = b.Load * new decimal(10),
                                     YardDutySessionNo = a.YardDutySessionNo,
                                     AreaNo = a.AreaNo,
                                     AreaName = a.AreaName

                                 };
            return owners;
        }
        #endregion
    }
}
