/*
 * Guards access to schools, rooms, classes, schedules, sessions, test tickets and school people by
 * throwing UnauthorizedAccessException when a non-admin requestor asks for records tied to a
 * school they are not linked to. A requestor counts as linked to a school when a SchoolPeople row
 * at that school has a PersonID shared with a Users row whose UserID is the requestor. Every
 * method asks AuthenticationData.CheckHasAdmin first; the list overloads check for an empty list
 * before that, so an empty list costs no lookup. Each call opens and disposes its own TDSContext,
 * so no state is shared between calls. GetRoomsWithAccess filters rather than throws, and
 * ArrayToString builds the id list used in each message.
 */
using System.Linq;
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific Schools
        /// </summary>
        public async static Task CheckSchoolAccess(IEnumerable<int> ids, int requestorId)
        {
            // The && short-circuits, so an empty list skips the admin lookup. ids is enumerated
            // again by the query and by the message, so a lazily built sequence is evaluated more
            // than once.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Loads the requestor's linked school ids into memory once. Distinct only
                    // trims duplicates from people linked to the same school more than once.
                    var schoolIDs = await db.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Distinct().ToArrayAsync();
                    // Unlike the query-based checks below, every requested id must appear in the
                    // loaded list, so an id naming no school at all is refused. Example: linked to
                    // schools 3 and 5, ids [3,7] fails on 7 and the message lists "3,7".
                    if (ids.Any(id => !schoolIDs.Contains(id)))
                        throw new UnauthorizedAccessException($"You do not have access to the school {ArrayToString(ids)}");
                }
            }
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific Schools
        /// </summary>
        public async static Task CheckSessionAccessByClassroomID(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                // Maps classroom ids to the school of each classroom's RoomItem. Ids that match no
                // classroom add nothing, and if none match the next query finds no rooms and the
                // call passes.
                var schoolIDs = await db.Classroom.Where(x => ids.Contains(x.ID)).Select(x => x.RoomItem.SchoolID).Distinct().ToArrayAsync();
                // Refuses when any room in those schools belongs to a school the requestor has no
                // SchoolPeople link to. The subquery only yields the room's own school id when
                // such a link exists, so Contains is a per-school membership test.
                if (await db.Rooms.Where(p => schoolIDs.Contains(p.SchoolID) && !p.School.SchoolPeople.Join(db.Users,
                        u => u.PersonID,
                        v => v.PersonID,
                        (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID)).AnyAsync())
                    throw new UnauthorizedAccessException($"You do not have access to the room {ArrayToString(ids)}");
            }
        }
        
        /// <summary>
        /// Returns the rooms that the requestor has access to
        /// </summary>
        public async static Task<IEnumerable<Room>> GetRoomsWithAccess(IEnumerable<Room> rooms, int requestorId)
        {
            // Ids are materialised once so the query below does not re-enumerate the caller's
            // rooms.
            var ids = rooms.Select(x => x.ID).ToArray();
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // The result is a fresh set of rows from this context, not the objects passed
                    // in. Passed rooms with no matching row, or whose school the requestor is not
                    // linked to, are dropped. Example: room 1 in school 3 and room 2 in school 9,
                    // requestor linked only to 3, gives just room 1.
                    return await db.Rooms.Where(p => ids.Contains(p.ID) && p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID)).ToArrayAsync();
                }
            }

            // For admins or an empty input, the caller's own sequence is handed back unchanged.
            return rooms;
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific school people
        /// </summary>
        public async static Task CheckSchoolPersonAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // The three GroupJoin/SelectMany steps with DefaultIfEmpty are left joins, so
                    // they can only repeat a SchoolPeople row, never drop one; the filter looks
                    // only at that row, so the outcome rests on each requested SchoolPeople id's
                    // school alone. Ids matching no row pass.
                    if (await db.SchoolPeople.GroupJoin(db.SchoolClassPerson,
                        p => new { p.ID },
                        e => new { ID = e.SchoolPersonID },
                        (p, e) => new { p, e }).SelectMany(a => a.e.DefaultIfEmpty(), (a, e) => new { p = a.p, e = e }).GroupJoin(db.SchoolClassSchedule,
                            a => new { a.p.SchoolClassID },
                            c => new { c.SchoolClassID },
                            (a, c) => new { p = a.p, e = a.e, c = c }).SelectMany(a => a.c.DefaultIfEmpty(), (a, c) => new { p = a.p, e = a.e, c = c }).GroupJoin(db.SchoolDayPeriodSchedule,
                                a => new { a.c.SchoolDaySchedulePeriodID },
                                d => new { SchoolDaySchedulePeriodID = d.ID },
                                (a, d) => new { p = a.p, c = a.c, d = d }).SelectMany(a => a.d.DefaultIfEmpty(), (a, d) => new { p = a.p, c = a.c, d = d }).Where(p => ids.Contains(p.p.ID) && !p.p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.p.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the school person {ArrayToString(ids)}");
                }
            }
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific Session
        /// </summary>
        public async static Task CheckSessionAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // The session's school is reached through its Proctor's SchoolPeople row.
                    // Sessions whose id matches nothing never refuse.
                    if (await db.Session.Where(p => ids.Contains(p.ID) && !p.Proctor.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.Proctor.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the session {ArrayToString(ids)}");
                }
            }
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific test tickets
        /// </summary>
        public async static Task CheckStudentSessionAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // A test ticket is judged by the school of the proctor of the session of its
                    // SchoolPerson, three navigations deep; tickets matching no row pass.
                    if (await db.TestTicket.Where(p => ids.Contains(p.ID) && !p.SchoolPerson.Session.Proctor.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolPerson.Session.Proctor.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the test tickets {ArrayToString(ids)}");
                }
            }
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific test ticket
        /// </summary>
        public async static Task CheckStudentSessionAccess(int id, int requestorId)
        {
            // This single-id overload has no empty check, so the admin lookup always runs.
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    if (await db.TestTicket.Where(p => id == p.ID && !p.SchoolPerson.Session.Proctor.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolPerson.Session.Proctor.SchoolID))
                        .AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the test ticket {id}");
                }
            }
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific Classes
        /// </summary>
        public async static Task CheckSchoolClassAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Only class membership rows whose SchoolPersonID is a SchoolPeople row with
                    // role Description exactly "Teacher" and with a Users row take part; the
                    // school judged is that teacher's. A class with no such teacher row yields
                    // nothing and passes.
                    if (await db.SchoolClassPerson.Join(db.SchoolPersonRole.Where(r => r.Description == "Teacher").Join(db.SchoolPeople,
                            r => r.ID,
                            p => p.SchoolPersonRoleID,
                            (r, p) => new { r, p }).Join(db.Users,
                                a => a.p.PersonID,
                                u => u.PersonID,
                                (a, u) => new { r = a.r, p = a.p, u = u }),
                        c => c.SchoolPersonID,
                        s => s.p.ID,
                        (c, s) => new { c, s }).Where(e => ids.Contains(e.c.SchoolClassID) && !e.s.p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(e.s.p.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the class {ArrayToString(ids)}");
                }
            }
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific SchoolDaySchedule
        /// </summary>
        public async static Task CheckSchoolDayAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // As with school people above, both left joins only repeat day-schedule rows;
                    // the refusal depends on each requested SchoolDaySchedule's own school.
                    if (await db.SchoolDaySchedule.GroupJoin(db.SchoolClassSchedule,
                            p => new { p.ID },
                            c => new { ID = c.SchoolDayScheduleID },
                            (p, c) => new { p, c }).SelectMany(a => a.c.DefaultIfEmpty(), (a, c) => new { p = a.p, c = c }).GroupJoin(db.SchoolDayPeriodSchedule,
                                a => new { a.c.SchoolDaySchedulePeriodID },
                                d => new { SchoolDaySchedulePeriodID = d.ID },
                                (a, d) => new { p = a.p, c = a.c, d = d }).SelectMany(a => a.d.DefaultIfEmpty(), (a, d) => new { p = a.p, c = a.c, d = d }).Where(p => ids.Contains(p.p.ID) && !p.p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.p.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the school day {ArrayToString(ids)}");
                }
            }
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific DayPeriods
        /// </summary>
        public async static Task CheckDayPeriodAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Here the left joins run from the period through class schedules to day
                    // schedules, but again only the period row's own school is tested.
                    if (await db.DayPeriodSchedule.GroupJoin(db.SchoolClassSchedule,
                            p => new { p.ID },
                            c => new { ID = c.SchoolDaySchedulePeriodID },
                            (p, c) => new { p, c }).SelectMany(a => a.c.DefaultIfEmpty(), (a, c) => new { p = a.p, c = c }).GroupJoin(db.SchoolDaySchedule,
                                a => new { a.c.SchoolDayScheduleID },
                                d => new { SchoolDayScheduleID = d.ID },
                                (a, d) => new { p = a.p, c = a.c, d = d }).SelectMany(a => a.d.DefaultIfEmpty(), (a, d) => new { p = a.p, c = a.c, d = d }).Where(p => ids.Contains(p.p.ID) && !p.p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.p.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the day period {ArrayToString(ids)}");
                }
            }
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific Session
        /// </summary>
        public async static Task CheckSessionAccess(int id, int requestorId)
        {
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Single-id form of the session check; the admin lookup always runs and a
                    // missing session passes.
                    if (await db.Session.Where(p => p.ID == id && !p.Proctor.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.Proctor.SchoolID))
                        .AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the session {id}");
                }
            }
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific SchoolPerson
        /// </summary>
        public async static Task CheckPersonAccess(IEnumerable<int> personIDs, int requestorId)
        {
            if (personIDs.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Builds the list of requested person ids the requestor may see, then refuses
                    // if Except leaves any. An id comes back only when a Users row with that
                    // PersonID joins, by PersonID, to a SchoolPeople row whose UserID is the
                    // requestor and whose school shares an LEAID with some SchoolPeople row
                    // holding the role "Teacher". Example: ids [10,11] with only 10 returned
                    // leaves [11] and throws. Unlike the other query checks, ids matching no row
                    // are refused.
                    if (personIDs.Except(await db.Users.Join(db.SchoolPeople.Join(db.SchoolPersonRole,
                            p => new { p.SchoolPersonRoleID },
                            r => new { SchoolPersonRoleID = r.ID },
                            (p, r) => new { p, r }).Join(db.SchoolPeople,
                                a => new { a.p.School.LEAID },
                                s => new { s.School.LEAID },
                                (a, s) => new { a, s }).Where(x => x.a.r.Description == "Teacher" && x.s.School.SchoolPeople.Select(x => x.PersonID).Contains(x.s.PersonID)).Select(x => x.s),
                        u => new { u.PersonID },
                        t => new { t.PersonID },
                        (u, t) => new { u, t }).Where(u => personIDs.Contains(u.u.PersonID) && u.t.UserID == requestorId).Select(u => u.u.PersonID).ToListAsync()).Any())
                        throw new UnauthorizedAccessException($"You do not have access to the school person {ArrayToString(personIDs)}");
                }
            }
        }
        
        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific SchoolPerson
        /// </summary>
        public async static Task CheckSchoolPersonIDAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Ids are SchoolPeople primary keys; ids with no row pass.
                    if (await db.SchoolPeople.Where(p => ids.Contains(p.ID) && !p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the school person {ArrayToString(ids)}");
                }
            }
        }
        
        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific SchoolPerson
        /// </summary>
        public async static Task CheckSchoolPersonLoginIDAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Ids are matched against SchoolPersonLoginID, not the primary key, so the
                    // caller must pass login ids.
                    if (await db.SchoolPeople.Where(p => ids.Contains(p.SchoolPersonLoginID) && !p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the school person {ArrayToString(ids)}");
                }
            }
        }
        
        public async static Task CheckSchoolPersonLoginAccess(IEnumerable<int> personIDs, int requestorId)
        {
            if (personIDs.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Login rows are inner-joined to SchoolPeople on the login id, then
                    // left-joined to Users, which adds rows but drops none. Refusal needs an
                    // ARFTicketLogin row for the requested login id whose matched person's school
                    // is not linked to the requestor; login ids without such rows pass.
                    if (await db.ARFTicketLogin.Join(db.SchoolPeople,
                            l => new { l.LoginPersonID },
                            p => new { LoginPersonID = p.SchoolPersonLoginID },
                            (l, p) => new { l, p }).GroupJoin(db.Users,
                                a => new { a.p.PersonID },
                                u => new { u.PersonID },
                                (a, u) => new { l = a.l, p = a.p, u = u }).SelectMany(a => a.u.DefaultIfEmpty(), (a, u) => new { l = a.l, p = a.p, u = u }).Where(p => personIDs.Contains(p.l.LoginPersonID) && !p.p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.p.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the session person {ArrayToString(personIDs)}");
                }
            }
        }

        public async static Task CheckSessionPersonAccess(IEnumerable<int> personIDs, int requestorId)
        {
            if (personIDs.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Same join as the login check, still joined through the login id, but the
                    // requested ids are matched against SessionPersonID on the ticket login row.
                    if (await db.ARFTicketLogin.Join(db.SchoolPeople,
                            l => new { l.LoginPersonID },
                            p => new { LoginPersonID = p.SchoolPersonLoginID },
                            (l, p) => new { l, p }).GroupJoin(db.Users,
                                a => new { a.p.PersonID },
                                u => new { u.PersonID },
                                (a, u) => new { l = a.l, p = a.p, u = u }).SelectMany(a => a.u.DefaultIfEmpty(), (a, u) => new { l = a.l, p = a.p, u = u }).Where(p => personIDs.Contains(p.l.SessionPersonID) && !p.p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.p.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the session person {ArrayToString(personIDs)}");
                }
            }
        }
        
        public async static Task CheckSchoolPersonAccessByLoginID(IEnumerable<int> personIDs, int requestorId)
        {
            if (personIDs.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Treats each id as a SchoolPersonLoginID and asks whether any matching person
                    // is at an unlinked school.
                    var loginPerson = await db.SchoolPeople.Where(p => personIDs.Contains(p.SchoolPersonLoginID) && !p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID)).AnyAsync();
                    
                    // Runs regardless of the first result, matching the same ids against
                    // SchoolPersonSessionID instead.
                    var sessionPerson = await db.SchoolPeople.Where(p => personIDs.Contains(p.SchoolPersonSessionID) && !p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID)).AnyAsync();
                    
                    // An id is refused if it hits an unlinked person under either reading, so the
                    // same number used as a login id and a session id for different people is
                    // checked against both.
                    if (loginPerson || sessionPerson)
                        throw new UnauthorizedAccessException($"You do not have access to the school person {ArrayToString(personIDs)}");
                }
            }
        }
        
        public async static Task CheckSessionPersonAccessByLoginID(IEnumerable<int> personIDs, int requestorId)
        {
            if (personIDs.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Session-id half of the check above on its own.
                    if (await db.SchoolPeople.Where(p => personIDs.Contains(p.SchoolPersonSessionID) && !p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the session person {ArrayToString(personIDs)}");
                }
            }
        }

        static string ArrayToString(IEnumerable<int> Ids)
        {
            // Joins with a bare comma and no spaces, in input order with duplicates kept; [3,7]
            // gives "3,7".
            return string.Join(',', Ids);
        }
    }
}
