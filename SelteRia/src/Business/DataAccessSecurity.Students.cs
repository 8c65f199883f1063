/*
 * Enforces student access for a requestor. Each overload lets admins through; otherwise it opens a
 * primary TDSContext and looks for a requested student with a SchoolPeople row at a school the
 * requestor's user is not linked to through SchoolPeople. Finding one throws
 * UnauthorizedAccessException. One overload checks a set of student IDs, the other a student code.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task AssertHasAccessToStudents(IEnumerable<int> ids, int requestorId)
        {
            // An empty ID set returns at once, with no admin lookup and no query.
            if (ids.Any())
            {
                // Admins skip the school comparison entirely.
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    // The query only needs to find one offending row, so students whose
                    // SchoolPeople rows are all at the requestor's schools pass. Students with no
                    // SchoolPeople row drop out of the inner join and raise nothing.
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

                    // Check if all students belong to schools that belong to the teacher
                    var access = await db.Students
                        .Join(
                        db.SchoolPeople,
                        p => p.PersonID,
                        r => r.PersonID,
                        (p, r) => new { p, r }
                        )
                        .Where(p => ids.Contains(p.p.StudentID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(pair => pair.v.UserID.Equals(requestorId)).Select(pair => pair.u.SchoolID).Contains(p.r.SchoolID))
                        .Select(p => p.p)
                        .AnyAsync();

                    // Despite its name, access being true means a disallowed row was found.
                    if (access)
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the student {0}", DataAccessSecurity.ArrayToString(ids)));
                }
            }
        }

        /// <summary>
        /// Same check as the ID overload, matching students on Code instead of StudentID.
        /// </summary>
        public static async Task AssertHasAccessToStudents(string studentCode, int requestorId)
        {
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

                // Check if all students belong to schools that belong to the teacher
                var access = await db.Students
                    .Join(
                    db.SchoolPeople,
                    p => p.PersonID,
                    r => r.PersonID,
                    (p, r) => new { p, r }
                    )
                    .Where(p => p.p.Code == studentCode && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(pair => pair.v.UserID.Equals(requestorId)).Select(pair => pair.u.SchoolID).Contains(p.r.SchoolID))
                    .AnyAsync();

                // As above, true means a student at another school matched the code.
                if (access)
                    throw new UnauthorizedAccessException(string.Format("You do not have access to the student {0}", studentCode));
            }
        }
    }
}
