/*
 * Reads archived yard-duty data for one teacher. GetTeacherYardDuty finds the yard-duty sessions
 * for a day and timeframe in active, undeleted archives of the calendar whose date range covers
 * the date and that list the teacher. It then builds one TeacherDuty per session area, with that
 * area's area and role. The two GetTeacherUnavailabilities forms page undeleted yard-duty
 * unavailability records, either for all archived teachers of a calendar or for one teacher. Every
 * method checks the user's access before it opens a primary-connection context.
 */
#region

using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;
using static SelteRia.DBData.Primary.TDSContext;
using IOMapping = SelteRia.Model.IOMapping;

#endregion

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// The first matching session supplies the archive, day, timeframe and archive dates of the
        /// result, while areas come from all matching sessions.
        /// </summary>
        public async Task<TeacherYardDuty> GetTeacherYardDuty(int calendarId, DateTime date, int dayId, int timeframeOrderNo, string teacherCode, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            using (TDSContext context = new(ConnectionType.Primary))
            {
                // Distinct collapses repeats made by the joins: if two undeleted teacher rows with
                // this code sit in one archive, each of its sessions would otherwise appear twice.
                var sessions = await (from tdsArchive in context.Archive_TDS
                                      where tdsArchive.CalendarID == calendarId
                                            && tdsArchive.DeletedDate == null
                                            && tdsArchive.IsActive == true
                                            && TDSDateTimeExtensions.BetweenDates(date, tdsArchive.ArchiveDateStart, tdsArchive.ArchiveDateEnd)
                                      join teacherArchive in context.Archive_Teachers on tdsArchive.ID equals teacherArchive.Archive_TDID
                                      where teacherArchive.TeacherCode == teacherCode && teacherArchive.DeletedDate == null
                                      join sessionArchive in context.Archive_YardDutySessions on tdsArchive.ID equals sessionArchive.Archive_TDID
                                      where sessionArchive.DayID == dayId
                                            && sessionArchive.TimeframeOrderNo == timeframeOrderNo
                                      select sessionArchive)
                                      .Distinct()
                                      .ToArrayAsync();

                var yardDuty = sessions.FirstOrDefault();
                // The teacher is read from the same archive as the chosen session, so the name and
                // ID belong to that archive.
                var teacher = await context.Archive_Teachers.FirstOrDefaultAsync(p => p.Archive_TDID == yardDuty.Archive_TDID && p.TeacherCode == teacherCode && p.DeletedDate == null);

                // The open context is passed in, so this call has to stay inside the using block.
                teacher.GetUnavailabilitySet(context);

                var group = await context.Archive_Groups.FirstOrDefaultAsync(p => p.ID == teacher.Archive_GroupID);
                var day = await context.Archive_Days.FirstOrDefaultAsync(p => p.ID == yardDuty.DayID);
                var timeframe = await context.Archive_Timeframes.FirstOrDefaultAsync(p => p.ID == yardDuty.TimeframeID);
                // The IDs of every matched session are gathered so that one query fetches the
                // session areas of all of them.
                var sessionIds = Array.ConvertAll(sessions, p => p.ID);
                var areasWithIds = await context.Archive_YardDutySessionAreas.
                    Where(p => sessionIds.Contains(p.SessionID))
                    .Select(p => new
                    {
                        SessionArea = p,
                        p.ID,
                    })
                    .ToArrayAsync();
                // Area rows are loaded in one query by their IDs and are matched to each session
                // area in memory inside the loop.
                var areaIds = Array.ConvertAll(areasWithIds, p => p.SessionArea.AreaID);
                var areas = await context.Archive_Areas.Where(p => areaIds.Contains(p.ID)).ToArrayAsync();

                var assignedTeam = new List<TeacherDuty>();

                // Mapping Areas
                foreach (var area in areasWithIds)
                {
                    var schoolArea = areas.FirstOrDefault(p => p.ID == area.SessionArea.AreaID);
                    var areaSession = new IOMapping.Area()
                    {
                        ID = schoolArea.ID,
                        Name = schoolArea.Name,
                        OrderNo = schoolArea.OrderNo,
                    };

                    // Each session area runs two more queries, one for its first role session and
                    // one for that session's role, so the cost grows with the number of areas.
                    var roleSession = await context.Archive_RoleSessions.FirstOrDefaultAsync(p => p.YardDutySessionAreaID == area.ID);
                    var role = await context.Archive_YardDutyRoles.FirstOrDefaultAsync(p => p.ID == roleSession.RoleID);
                    var roleSessionRole = new IOMapping.Role()
                    {
                        ID = role.ID,
                        Name = role.Name,
                        OrderNo = role.OrderNo,
                    };

                    // Every duty carries the name of the teacher's group, which is looked up once
                    // above.
                    var duty = new TeacherDuty(group.Name, area.SessionArea.YardDutySessionID, area.SessionArea.ID, teacher, areaSession, roleSessionRole);
                    assignedTeam.Add(duty);
                }

                // ArchiveStart and ArchiveEnd are taken from the chosen session record.
                return new IOMapping.TeacherYardDuty()
                {
                    TeacherName = teacher.Name,
                    ArchiveStart = yardDuty.ArchiveDateStart,
                    ArchiveEnd = yardDuty.ArchiveDateEnd,
                    TeacherID = teacher.ID,
                    Timeframe = new IOMapping.Timeframe
                    {
                        ID = timeframe.ID,
                        Name = timeframe.Name,
                        OrderNo = timeframe.OrderNo
                    },
                    Day = new IOMapping.Day
                    {
                        ID = day.ID,
                        Name = day.Name,
                        OrderNo = day.OrderNo
                    },
                    AssignedTeam = assignedTeam.ToArray()
                };
            }
        }
        /// <summary>
        /// Calendar form: unavailabilities are kept when their archived teacher's calendar ID
        /// matches. The page number is zero-based, so page 1 with pageSize 20 returns rows 21 to
        /// 40.
        /// </summary>
        public async Task<IEnumerable<TDS_TeacherYardDutyUnavailablesArchive>> GetTeacherUnavailabilities(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var result = new List<TDS_TeacherYardDutyUnavailablesArchive>();
            using (TDSContext context = new(ConnectionType.Primary))
            {
                var YardDutiesQuery = (from yardDutyUnavailability in context.Archive_TeacherYardDutyUnavailables
                                       join archive in context.Archive_Teachers
                                        on yardDutyUnavailability.TeacherID equals archive.ID
                                       where archive.Archive_CalendarID == calendarId
                                        & yardDutyUnavailability.DeletedDate == null
                                       select yardDutyUnavailability);
                // Ordering by ID first, then by session and teacher, gives Skip and Take a fixed
                // row order.
                var YardDuties = await YardDutiesQuery
                    .OrderBy(p => p.ID)
                    .ThenBy(p => p.YardDutySessionID)
                    .ThenBy(p => p.TeacherID)
                    .Skip(page * pageSize)
                    .Take(pageSize)
                    .ToArrayAsync();

                foreach (var YardDuty in YardDuties)
                {
                    result.Add(new TDS_TeacherYardDutyUnavailablesArchive(YardDuty));
                }
            }

            return result;
        }

        /// <summary>
        /// Teacher form: access is checked on the archived teacher, and the join keeps only
        /// unavailabilities of that teacher ID.
        /// </summary>
        public async Task<IEnumerable<TDS_TeacherYardDutyUnavailablesArchive>> GetTeacherUnavailabilities(int teacherId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTeachersArchiveAccess(teacherId, userId);
            var result = new List<TDS_TeacherYardDutyUnavailablesArchive>();
            using (TDSContext context = new(ConnectionType.Primary))
            {
                var yardDuties = (from yardDutyUnavailability in context.Archive_TeacherYardDutyUnavailables
                                  join teacher
                                   in context.Archive_Teachers on yardDutyUnavailability.TeacherID equals teacher.ID
                                  where teacher.ID == teacherId
                                    && yardDutyUnavailability.DeletedDate == null
                                  select yardDutyUnavailability)
                                  .OrderBy(p => p.ID)
                                  .ThenBy(p => p.TeacherID)
                                  .Skip(page * pageSize)
                                  .Take(pageSize);

                // The query runs only when this loop enumerates it, so the loop must stay inside
                // the using block while the context is open.
                foreach (var YardDuty in yardDuties)
                {
                    result.Add(new TDS_TeacherYardDutyUnavailablesArchive(YardDuty));
                }
            }

            return result;
        }
    }
}
