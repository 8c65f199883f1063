/*
 * Turns lesson and yard duty cancellations into set 1 change codes per teacher code by joining
 * each cancellation to the archived periods, timetables, teachers and lookup tables. Inner joins
 * decide who gets a code and left joins only fill display fields. A cancellation whose keys don't
 * join therefore yields no code rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class TeacherChangesData
    {
        /// <summary>
        /// Adds a change code, in set 1 ahead of the replacements, to each teacher of a cancelled
        /// lesson (type 1: the teachers of the timetable rows of the lesson's group row in that
        /// period) and to the teacher of each cancelled yard duty (type 2).
        /// </summary>
        private static void ProcessTeacherCancellations(
            IEnumerable<LessonCancellation> lessonCancellations,
            IEnumerable<YardDutyCancellation> yardDutyCancellations,
            IEnumerable<CancellationReason> cancelReasons,
            IEnumerable<TDS_TimetablesArchive> timetables,
            IEnumerable<TimeframeArchive> periods,
            IEnumerable<TDS_RoomsArchive> rooms,
            IEnumerable<TeacherChangeCodeDetails> allTeachers,
            IEnumerable<TDS_ClassesArchive> classes,
            IEnumerable<TDS_YardDutySessionsArchive> yardSessions,
            IEnumerable<TDS_YardDutyAreasArchive> yardDutyAreas,
            IEnumerable<TDS_YardDutiesArchive> teacherYardDuties,
            IEnumerable<TeacherAbsence> teacherAbsences,
            IEnumerable<TeacherReplacement> teacherReplacements,
            IEnumerable<CalendarActivityTeacher> activityTeachers,
            ref TeacherChangesInfoCollection teacherChangeDetails)
        {
            // A lesson cancellation reaches teachers through its period, matched by order number,
            // and then every timetable row with that period and group row; a null PeriodId joins
            // as 0. One code is made per matching timetable row, so two rows for the same teacher
            // give that teacher two codes.
            var lessons =
                from lc in lessonCancellations
                join u in periods on lc.TimeframeOrderNo equals u.Order
                join tt in timetables on new { PeriodID = u.PeriodId ?? 0, lc.GroupRowID } equals new { tt.PeriodID, tt.GroupRowID }
                join t in allTeachers on tt.TeacherID equals t.ArchiveTeacherID
                join cr in cancelReasons on lc.CancellationReasonID equals cr.ID into cr2
                from cr in cr2.DefaultIfEmpty()
                join cl in classes on tt.ClassID equals cl.ID into cl2
                from cl in cl2.DefaultIfEmpty()
                join rm in rooms on tt.RoomID equals rm.ID into rm2
                from rm in rm2.DefaultIfEmpty()
                select new
                {
                    // A missing class, room or reason leaves empty strings and ClassId 0. Load is
                    // written with two decimals, so 1.5 becomes "1.50".
                    TeacherCode = t.Code,
                    Code = new TeacherChangeCodeDetails
                    {
                        Set = 1,
                        Type = (int)TeacherChangeCodeDetails.CodeType.LESSONCANCELLATION,
                        PeriodCode = u.Period?.Code,
                        PeriodName = u.Period?.Name,
                        ClassId = cl?.ID ?? 0,
                        ClassCode = cl?.Code ?? "",
                        ClassName = cl?.Name ?? "",
                        RoomCode = rm?.Code ?? "",
                        RoomName = rm?.Name ?? "",
                        CancellationReasonCode = cr?.Code ?? "",
                        CancellationReasonName = cr?.Name ?? "",
                        Load = string.Format("{0:0.00}", u.Load),
                        TimeframeOrderNo = lc.TimeframeOrderNo
                    }
                };

            // Yard duty cancellations find their teacher by code rather than by archive ID, and
            // need a period that has a yard duty session. The teacher's own duty for that session
            // is optional.
            var yardDuties =
                from yc in yardDutyCancellations
                join u in periods on yc.TimeframeOrderNo equals u.Order
                join ys in yardSessions on u.YardDutySessionId equals ys.ID
                join t in allTeachers on yc.TeacherCode equals t.Code
                join ty in teacherYardDuties on new { SessionID = ys.ID, TeacherID = (int?)t.ArchiveTeacherID } equals new { SessionID = ty.YardDutySessionID, ty.TeacherID } into ty2
                from ty in ty2.DefaultIfEmpty()
                join ya in yardDutyAreas on ty?.YardDutyAreaID equals ya.ID into ya2
                from ya in ya2.DefaultIfEmpty()
                join cr in cancelReasons on yc.CancellationReasonID equals cr.ID into cr2
                from cr in cr2.DefaultIfEmpty()
                select new
                {
                    // Without a teacher duty the area code is empty, the name falls back to the
                    // cancellation's AreaName and Load to the session's; for example, a session
                    // load of 0.5 gives "0.50".
                    TeacherCode = t.Code,
                    Code = new TeacherChangeCodeDetails
                    {
                        Set = 1,
                        Type = (int)TeacherChangeCodeDetails.CodeType.YARDDUTYCANCELLATION,
                        IsYardDuty = true,
                        YardDutyTimeCode = ys.Code,
                        YardDutyTimeName = ys.Name,
                        YardAreaCode = ya?.Code ?? "",
                        YardAreaName = ya?.Name ?? yc.AreaName,
                        CancellationReasonCode = cr?.Code ?? "",
                        CancellationReasonName = cr?.Name ?? "",
                        Load = string.Format("{0:0.00}", ty?.Load ?? ys.Load),
                        TimeframeOrderNo = yc.TimeframeOrderNo
                    }
                };

            // Lesson codes are added before yard duty codes, each under its teacher code.
            foreach (var item in lessons.Concat(yardDuties))
                teacherChangeDetails.AddTeacherPeriodCode(item.TeacherCode, item.Code);
        }
    }
}
