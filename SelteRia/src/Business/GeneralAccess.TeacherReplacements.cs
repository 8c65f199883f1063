/*
 * Builds the teacher replacement rows for one calendar and day, shown as period or yard duty
 * codes, class, room, roll class and both teachers' codes. It fetches the day's ID, keeps the
 * timeframes of that day and builds a teacher lookup from the regular and emergency teacher lists.
 * Absences are then matched to timeframes, teachers, timetable slots or yard duties, and reasons;
 * replacements are matched the same way. A final query links each replacement to its absence
 * through course, class group and roll class, drops rows without rooms and orders them by
 * timeframe. It reads shared in-memory collections held outside this method and does not change
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business.DailyOrganiser;
using SelteRia.Model;
using SelteRia.Model.TDArchive;
using SelteRia.Model.Daily;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        private static async Task<IEnumerable<TeacherReplacements>> TeacherReplacements(int calendarId, DateTime date, int requestorId)
        {
            var baseDate = new DateTime(date.Year, date.Month, date.Day);

            var calendar = await DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);
            var dayCode = await TDArchiveData.GetDayCode(calendarId, date, requestorId);
            // The day ID picks which timeframes apply; absences and replacements later join on
            // timeframe order, so a row whose order number has no timeframe on this day drops out.
            var dayID = await TDArchiveData.GetDayID(calendarId, date, requestorId);
            var timeframes = Timeframes.Where(x => x.DayID == dayID).Select(s => s).ToList();
            var teacherReplacementsList = new List<TeacherReplacements>();
            // Keyed by archive teacher ID, while the value's ID holds the teacher ID; ToDictionary
            // throws if two teachers share an archive ID.
            var teachersList = TeacherList.ToDictionary(teacher => teacher.ArchiveTeacherID, teacher => new CodeDetails() { ID = teacher.TeacherID, Code = teacher.Code, FirstName = teacher.FirstName, LastName = teacher.LastName, Order = teacher.Order });

            foreach (var teacher in EmergencyTeacherData.EmergencyTeachers)
            {
                // Emergency teachers are keyed by their teacher ID and added only when the key is
                // free, so a regular teacher with the same key keeps its entry.
                if (!teachersList.ContainsKey(teacher.TeacherID))
                {
                    teachersList.Add(teacher.TeacherID, new CodeDetails
                    {
                        ID = teacher.TeacherID,
                        Code = teacher.Code,
                        FirstName = teacher.FirstName,
                        LastName = teacher.LastName,
                        Order = teacher.Order
                    });
                }
            }

            // Starting with Classes
            var timeTableRooms = BaseData.Timetables.GroupJoin(BaseData.Rooms.Select(p => new CodeDetails { ID = p.ID, Code = p.Code, Name = p.Name }), p => p.RoomID, q => q.ID,
            (p, q2) => { return new { p, q2 }; }).SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { p = a.p, q = q }).GroupJoin(BaseData.Classes, p => p.p.ClassID, r => r.ID,
            (a, r2) => new { a, r2 }).SelectMany(a => a.r2.DefaultIfEmpty(), (a, r) => new
            {
                Timetable = a.a.p,
                Rooms = new CodeDetails[] { a.a.q },
                Class = r == null ? null : new { r.Code, r.Name }
            }).ToList();

            // A left join, like the timetable one above it: a duty or timetable slot with no
            // matching area or room still gets a one-element array holding null.
            var yardDutyAreas = TeacherArchiveData.TeacherYardDuties.GroupJoin(BaseData.YardDutyAreas.Select(p => new CodeDetails { ID = p.ID, Code = p.Code, Name = p.Name }), a => a.YardDutyAreaID, q => q.ID,
            (a, q2) => new { a, q2 }).SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new
            {
                YardDuty = a.a,
                Areas = new CodeDetails[] { q },
            }).ToList();

            // Absences are matched to teachers by code, not ID, then left-joined to the timetable
            // by period and archive teacher key. A timeframe without a period uses period 0, and
            // one without a yard duty session uses session 0. Rooms come from the timetable match
            // and fall back to the yard duty areas. One absence can give several rows when it
            // matches several slots or duties, and a missing reason leaves AbsenceReason null.
            var absentTeachers = TeacherData.TeacherAbsences.Join(timeframes, a1 => a1.TimeframeOrderNo, s1 => s1.Order, (a1, s1) => new { a1, s1 }).Join(teachersList, a => a.a1.TeacherCode,
            r1 => r1.Value.Code, (a, r1) => new { a, r1 }).GroupJoin(timeTableRooms, a => new { PeriodID = a.a.s1.PeriodId.HasValue ? a.a.s1.PeriodId : 0, TeacherID = a.r1.Key }, t1 =>
            new { PeriodID = (int?)t1.Timetable.PeriodID, TeacherID = t1.Timetable.TeacherID ?? 0 },
            (a, t2) => new { a, t2 }).SelectMany(a => a.t2.DefaultIfEmpty(), (a, t1) => new { a.a, t1 }).GroupJoin(yardDutyAreas, a => new { YardDutySessionID = a.a.a.s1.YardDutySessionId.HasValue ? a.a.a.s1.YardDutySessionId : 0, TeacherID = a.a.r1.Key },
            u1 => new { YardDutySessionID = (int?)u1.YardDuty.YardDutySessionID, TeacherID = u1.YardDuty.TeacherID ?? 0 },
            (a, u2) => new { a, u2 }).SelectMany(a => a.u2.DefaultIfEmpty(), (a, u1) => new
            {
                a.a.a.a.a1,
                a.a.a.a.s1,
                a.a.a.r1,
                a.a.t1,
                u1,
            }).GroupJoin(ReasonData.AbsenceReasons, a => a.a1.TeacherAbsenceReasonID, w1 => w1.ID,
            (a, w3) => new { a, w3 }).SelectMany(a => a.w3.DefaultIfEmpty(), (a, w1) => new
            {
                Absence = a.a.a1,
                Timeframe = a.a.s1,
                AbsentTeacher = new CodeDetails { Code = a.a.r1.Value.Code, FirstName = a.a.r1.Value.FirstName, LastName = a.a.r1.Value.LastName },
                AbsenceReason = w1,
                Rooms = a.a.t1 == null ? a.a.u1?.Areas : a.a.t1.Rooms,
                Class = a.a.t1?.Class
            }).ToList();

            // Same matching as for absences, keyed on the replacement teacher's code. The yard
            // duty key keeps a null session ID, and since the other side is never null such rows
            // match no area. Only replacements with a DuplicateTeacherReplacementID are kept.
            var replacementTeachers = TeacherData.TeacherReplacements.Join(TeacherData.TeacherAbsences, a1 => a1.TeacherAbsenceID, b1 => b1.ID, (a1, b1) => { return new { a1, b1 }; }).Join(timeframes, a => a.b1.TimeframeOrderNo, s1 => s1.Order,
            (a, s1) => new { a, s1 }).Join(teachersList, a => a.a.a1.ReplacementTeacherCode, r1 => r1.Value.Code, (a, r1) => new { a, r1 }).GroupJoin(timeTableRooms, a => new { PeriodID = a.a.s1.PeriodId.HasValue ? a.a.s1.PeriodId : 0,
                TeacherID = a.r1.Key
            }, t1 => new { PeriodID = (int?)t1.Timetable.PeriodID, TeacherID = t1.Timetable.TeacherID ?? 0 },
            (a, t2) => new { a, t2 }).SelectMany(a => a.t2.DefaultIfEmpty(), (a, t1) => new { a.a, t1 }).GroupJoin(yardDutyAreas, a => new
            {
                YardDutySessionID = a.a.a.s1.YardDutySessionId,
                TeacherID = a.a.r1.Key
            }, u1 => new { YardDutySessionID = (int?)u1.YardDuty.YardDutySessionID, TeacherID = u1.YardDuty.TeacherID ?? 0 },
            (a, u2) => new { a, u2 }).SelectMany(a => a.u2.DefaultIfEmpty(), (a, u1) => new
            {
                a.a.a.a.a.a1,
                a.a.a.a.s1,
                Rooms = a.a.t1 == null ? u1?.Areas : a.a.t1.Rooms,
                Class = a.a.t1 == null ? null : a.a.t1.Class
            }).Where(a => a.a1.DuplicateTeacherReplacementID != null).Select(a => new
            {
                Replacement = a.a1,
                Timeframe = a.s1,
                Rooms = a.Rooms,
                Class = a.Class,
            }).ToList();

            var calendarActivityRooms = CalActivities.CalendarActivityRooms.Join(BaseData.Rooms.Select(p => new CodeDetails { ID = p.ID, Code = p.Code, Name = p.Name }), r3 => r3.RoomCode, u3 => u3.Code, (r3, u3) => new { r3, u3 }).GroupBy(a => a.r3.CalendarActivityDayID, a => a.u3).Select(r4 => new
            {
                CalendarActivityDayID = r4.Key,
                Rooms = r4.ToArray(),
            }).ToList();

            // Now Building the Response.
            foreach (var item in (from p in TeacherData.TeacherReplacements
                                  join q in (from tr in TeacherData.TeacherReplacements
                                             join cr in BaseData.Courses on tr.GroupRowID equals cr.GroupRowID
                                             join cg in BaseData.ClassGroups on cr.ClassGroupID equals cg.ID
                                             join rc in BaseData.RollClasses on cg.RollClassID equals rc.ID
                                             join ab in absentTeachers on tr.TeacherAbsenceID equals ab.Absence.ID
                                             select new { ab, rc })
                                  on p.TeacherAbsenceID equals q.ab.Absence.ID into q8
                                  from q in q8.DefaultIfEmpty()
                                  join q2 in replacementTeachers on p.ID equals q2.Replacement.ID into q9
                                  from q2 in q9.DefaultIfEmpty()
                                  join r2 in teachersList on p.ReplacementTeacherCode equals r2.Value.Code into r3
                                  from r2 in r3.DefaultIfEmpty()
                                  where q != null
                                  select new
                                  {
                                      // The inner query links replacements to absences through
                                      // course, class group and roll class, and the outer join
                                      // matches on absence ID alone. A replacement therefore takes
                                      // every such row of its absence, and where q != null drops
                                      // replacements with none. Rooms and class come from the
                                      // replacement's own match first and fall back to the
                                      // absence's. If the replacement code has no teacher entry,
                                      // r2 is the default pair and its Value is null.
                                      TeacherReplacement = p,
                                      Absence = q?.ab.Absence,
                                      AbsentTeacher = q?.ab.AbsentTeacher,
                                      ReplacementTeacher = r2.Value,
                                      Timeframe = q != null ? q.ab.Timeframe : null,
                                      Rooms = q2?.Rooms ?? q?.ab.Rooms,
                                      Class = q2?.Class ?? q?.ab.Class,
                                      RollClass = q?.rc,
                                      AbsenceReason = q?.ab.AbsenceReason
                                  }).Distinct().Where(main => main.Rooms != null).OrderBy(main => main.Timeframe.Order).Distinct())

            {
                // Missing parts become empty strings. Room codes are joined with commas, and a
                // null room from the left joins leaves an empty segment, so rooms [R1, null] give
                // "R1,". Rooms was filtered to be non-null, so RoomCode is never null here.
                var teacherReplacement = new TeacherReplacements()
                {
                    PeriodCode = item.Timeframe.Period != null ? item.Timeframe.Period.Code : string.Empty,
                    YardDutySessionCode = item.Timeframe.YardDutySession != null ? item.Timeframe.YardDutySession.Code : string.Empty,
                    ClassCode = item.Class == null ? string.Empty : item.Class.Code,

                    RoomCode = (item.Rooms != null) ? string.Join(",", item.Rooms.Select(p => p?.Code).ToList()) : null,
                    RollClassCode = item.RollClass != null ? item.RollClass.Code : string.Empty,
                    ReplacementTeacherCode = item.ReplacementTeacher != null ? item.ReplacementTeacher.Code : string.Empty,
                    OldTeacherCode = item.AbsentTeacher != null ? item.AbsentTeacher.Code : string.Empty
                };
                // Rows are added in timeframe order, as sorted by the query.
                teacherReplacementsList.Add(teacherReplacement);
            }
            // An empty list comes back when no replacement reaches the final filters.
            return teacherReplacementsList;
        }
    }
}
