/*
 * Turns recorded replacements of absent teachers into activity-replacement change entries for the
 * replacing teacher. A first query gathers the room, activity teacher and students for each
 * teacher-room link and timeframe. A second query pairs room availabilities with their room
 * replacements. The main query starts from each replacement and follows its absence to the period,
 * activity teacher, day and calendar activity. It keeps only additional activity teachers with no
 * timetable row for the replacement's GroupRowID and the period's PeriodId (0 when null), then
 * adds each code to the teacherChangeDetails collection passed by ref.
 */
namespace SelteRia.Business.DailyOrganiser
{
    using System.Collections.Generic;
    using System.Linq;
    using SelteRia.Model.Daily;
    using SelteRia.Model.TDArchive;

    /// <summary>
    /// Teacher changes today
    /// </summary>
    public partial class TeacherChangesData
    {
        /// <summary>
        /// Adds the activities taken over by replacement teachers of absent teachers to the teacher changes
        /// </summary>
        private static void ProcessActivityReplacement(IEnumerable<TimeframeArchive> periods,
            IEnumerable<CalendarActivity> calTeacherActivities,
            IEnumerable<CalendarActivityDay> calActivitiesDays, IEnumerable<CalendarActivityTeacher> calActivitiesTeacher,
            IEnumerable<CalendarActivityRoom> calActivitiesRoom, IEnumerable<CalendarActivityTeacherRoomLink> calActRoomTeacherLink, 
            IEnumerable<CalendarActivityStudent> calActStudents, IEnumerable<CalendarActivityTimeframe> calActTimeframes,
            IEnumerable<TeacherReplacement> teacherReplacements, IEnumerable<TeacherAbsence> teacherAbsences,
            IEnumerable<TDS_YardDutySessionsArchive> yardSessions,
            IEnumerable<TDS_YardDutiesArchive> teacherYardDuties,
            IEnumerable<TeacherChangeCodeDetails> allTeachers,
            IEnumerable<TDS_TimetablesArchive> timetables,
            IEnumerable<TDS_StudentsArchive> allStudents,            
            BaseRoomDOData baseRoomData, BaseArchiveData baseData,
            ref TeacherChangesInfoCollection teacherChangeDetails) 
        {
            //rooms, timeframes and students of each teacher activity
            var teacherRoomLinks =
                from a in calActRoomTeacherLink
                join b in calActivitiesRoom
                    on new { a.CalendarActivityDayID, a.RoomCode }
                    equals new { b.CalendarActivityDayID, b.RoomCode } into b2
                from b in b2.DefaultIfEmpty()
                where b?.Additional ?? true
                join e in calActivitiesTeacher
                    on new { a.CalendarActivityDayID, a.TeacherCode }
                    equals new { e.CalendarActivityDayID, e.TeacherCode }
                join c in calActStudents
                    on a.ID equals c.CalendarActivityTeacherRoomLinkID into c2
                from c in c2.DefaultIfEmpty()
                join d in calActTimeframes
                    on a.CalendarActivityDayID equals d.CalendarActivityDayID into d1
                from d in d1.DefaultIfEmpty()
                group c by new { Link = a, Room = b, Timeframe = d, CalActivityTchr = e } into d
                select new
                {
                    // Students were grouped by link, room, timeframe and activity teacher, so a
                    // link that spans two timeframes yields two rows with the same students. The
                    // left join puts a null into the group when a link has no students, and the
                    // filter turns that into an empty array. Link and TeacherRoomLink carry the
                    // same object. The earlier where keeps links whose room row is missing (Room
                    // is null) or marked Additional, and drops the rest.
                    d.Key.Link,
                    d.Key.Room,
                    TeacherRoomLink = d.Key.Link,
                    ActivityTimeframe = d.Key.Timeframe,
                    ActivityTeacher = d.Key.CalActivityTchr,
                    Students = d.Where(s => s != null).ToArray()
                };

            // This is an inner join, so availabilities with no replacement row are absent here,
            // and the main query then falls back to the activity's own room.
            var roomReplacements =
                from a in baseRoomData.RoomAvailabilities
                join b in baseRoomData.RoomReplacements
                    on a.ID equals b.RoomAvailabilityID
                select new
                {
                    // Empty replacement codes become null so that the later ?? falls through to
                    // the original room. For example, a replacement code of "" with original room
                    // R1 makes the main query look up R1 in baseData.Rooms.
                    a.Date,
                    a.TimeframeOrderNo,
                    a.CalendarActivityTimeframeID,
                    a.RoomCode,
                    ReplacementRoomCode = string.IsNullOrEmpty(b.ReplacementRoomCode) ? null : b.ReplacementRoomCode,
                    a.CalendarActivityRoomID,
                    b.GroupRowID
                };

            //ADD Substitutions
            var allChanges =
                (from a in teacherReplacements
                join b in teacherAbsences 
                    on a.TeacherAbsenceID equals b.ID
                join c in periods 
                    on b.TimeframeOrderNo equals c.Order
                join k in timetables
                    on new { a.GroupRowID, PeriodID = c.PeriodId.GetValueOrDefault() }
                    equals new { k.GroupRowID, k.PeriodID } into k2
                from k in k2.DefaultIfEmpty()
                join d in allTeachers
                    on a.ReplacementTeacherCode equals d.Code
                join e in calActivitiesTeacher
                    on b.CalendarActivityTeacherID equals e.ID
                join f in calActivitiesDays
                    on e.CalendarActivityDayID equals f.ID
                join g in calTeacherActivities
                    on f.CalendarActivityID equals g.ID
                join i in teacherRoomLinks
                    on new { b.CalendarActivityTeacherID, b.CalendarActivityTimeframeID }
                    equals new { CalendarActivityTeacherID = (int?)i.ActivityTeacher.ID, CalendarActivityTimeframeID = i.ActivityTimeframe?.ID } into i2
                from i in i2.DefaultIfEmpty()
                //check for available room, if not get the room
                join j in roomReplacements
                    on new
                    {
                        // Anonymous-type keys compare member by member with default equality, so
                        // names and types must line up with the right-hand key. When no link row
                        // was found, the room and timeframe members are null and can only match
                        // room-replacement rows whose same members are also null.
                        b.Date,
                        b.TimeframeOrderNo,
                        i?.Room?.RoomCode,
                        a?.GroupRowID,
                        CalendarActivityRoomID = i?.Room?.ID,
                        CalendarActivityTimeframeID = i?.ActivityTimeframe?.ID
                    }
                    equals new { j.Date, j.TimeframeOrderNo, j.RoomCode, j.GroupRowID, j.CalendarActivityRoomID, j.CalendarActivityTimeframeID } into e2
                from j in e2.DefaultIfEmpty()
                join l in baseData.Rooms
                    on (j?.ReplacementRoomCode ?? i?.Room?.RoomCode) equals l.Code into l2
                from l in l2.DefaultIfEmpty()
                where k == null && e.Additional
                let setVal = 2
                let typeVal = (int)TeacherChangeCodeDetails.CodeType.ACTIVITYREPLACEMENT
                let teacherCodeVal = a.ReplacementTeacherCode
                let periodCode = (
                    c.YardDutySession != null ? 
                        c.YardDutySession.Code :
                        c.Period.Code
                    )
                let periodName = (
                    c.YardDutySession != null ? 
                        c.YardDutySession.Name :
                        c.Period.Name
                    )
                let yardDutyCode = (c.YardDutySession != null ? 
                        c.YardDutySession.Code :
                        c.Period.Code
                    )
                let yardDutyName = (c.YardDutySession != null ? 
                        c.YardDutySession.Name :
                        c.Period.Name
                    )
                let isYardDuty = (c.YardDutySession != null)
                let missingTeacherFirstName = e.TeacherName
                let missingTeacherCode = e.TeacherCode
                let load = GetLoad(c.YardDutySession != null, 
                    c.Order, yardSessions, teacherYardDuties, periods)
                let roomCode = (l?.Code ?? i?.Room?.RoomCode ?? "")
                let roomName = (l?.Name ?? i?.Room?.RoomName ?? "")
                let activityCode = g.Code
                let activityName = g.Name
                let starList = GetStudentList(allStudents, i?.Students)
                let timeframeOrderNo = c.Order
                select new
                {
                    // Set is fixed at 2 and Type at the activity-replacement code. The period and
                    // yard-duty fields both take the yard duty session's code and name when the
                    // period row has one, and otherwise the period's. Room code and name prefer
                    // the looked-up room (the replacement room first, then the original), then the
                    // link's room, then an empty string. The left joins can repeat one replacement
                    // several times. Distinct compares TeacherCode and Code, so copies merge only
                    // as far as TeacherChangeCodeDetails equality treats them as equal.
                    TeacherCode = teacherCodeVal,
                    Code = new TeacherChangeCodeDetails
                    {
                        Set = setVal,
                        Type = typeVal,
                        PeriodCode = periodCode,
                        PeriodName = periodName,
                        YardDutyTimeCode = yardDutyCode,
                        YardDutyTimeName = yardDutyName,
                        IsYardDuty = isYardDuty,
                        AbsentTeacherFirstName = missingTeacherFirstName,
                        AbsentTeacherCode = missingTeacherCode,
                        Load = load,
                        RoomCode = roomCode,
                        RoomName = roomName,
                        ActivityCode = activityCode,
                        ActivityName = activityName,
                        StudentList = starList,
                        TimeframeOrderNo = timeframeOrderNo
                    }
                }).Distinct();


            //add to list 
            foreach (var ch in allChanges)
            {
                // The query is deferred and runs only here, as the loop enumerates it. Each code
                // is filed under the replacement teacher's code, not the absent teacher's, in the
                // collection the caller passed by ref.
                teacherChangeDetails.AddTeacherPeriodCode(ch.TeacherCode, ch.Code);
            }
        }
    }
}
