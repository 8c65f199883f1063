/*
 * Soft-deletes users in the primary database and cleans up their records in the authentication
 * database. After an access check, it loads each requested user with the person, student, teacher,
 * school, role, access, group-membership and session rows tied to it. It flags the user, person,
 * students and teachers as deleted and removes the link rows. In the auth store, an account linked
 * to at most one school is removed with its sessions and multi-site record; an account linked to
 * several schools only loses its link to the given school. The changes are logged, then saved to
 * the primary context and after that to the auth context.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.DBData.Authentication;

namespace SelteRia.Business
{
    /// <summary>
    /// This class is a way t directly interact with the user
    /// </summary>
    public partial class UserData
    {
        /// <summary>
        /// Remove users based on a collection of userIds.
        /// Note: this does not delete the User.  Delete Users should be called separately.
        /// </summary>
        /// <param name="userIds"></param>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task Delete(IEnumerable<long> userIds, int schoolId, int requestorId)
        {
            // The access check runs on the requested ids before either context is opened, so a
            // rejected request touches no data.
            await DataAccessSecurity.CheckUserAccess(userIds, requestorId);

            using var contextPrimary = new TDSContext(TDSContext.ConnectionType.Primary);
            using var context = await AuthContext.GetContext();

            var users = await contextPrimary.Users
                .Include(a => a.Person).ThenInclude(a => a.SchoolPeople)
                .Include(a => a.Person).ThenInclude(a => a.Students).ThenInclude(a => a.SchoolStudents)
                .Include(a => a.Person).ThenInclude(a => a.Teachers).ThenInclude(a => a.SchoolTeachers)
                .Include(a => a.UserRole_Memberships)
                .Include(a => a.UserSystemAccessUsers)
                .Include(a => a.UserGroupMembershipUsers)
                .Include(a => a.UserSessions)
                .Where(a => userIds.Contains(a.UserID)).ToArrayAsync();

            // This takes every user on each loaded person's Users collection, so the auth query
            // can cover other accounts of the same person. For example, requesting user 5, whose
            // person also holds user 9, queries auth users 5 and 9. It is deferred LINQ and is
            // only evaluated inside the next query.
            var allUserIds = users.SelectMany(a => a.Person.Users).Select(a => (long)a.UserID);

            var authUsers = await context.Users.Include(a => a.Schools).Include(a => a.UserSessions).Where(a => allUserIds.Contains(a.UserID)).ToArrayAsync();

            foreach (User item in users)
            {
                // This is a soft delete: the user row stays and only gets the flag, while the link
                // rows below are actually removed.
                item.IsDeleted = true;

                // loop thorough students associated with person
                foreach (Student student in item.Person.Students)
                {
                    // delete students from schools
                    if (student.SchoolStudents != null && student.SchoolStudents.Any())
                        contextPrimary.SchoolStudents.RemoveRange(student.SchoolStudents);
                    student.IsDeleted = true;
                }

                // loop thorough teachers associated with person
                foreach (Teacher teacher in item.Person.Teachers)
                {
                    // delete teachers from schools
                    if (teacher.SchoolTeachers != null && teacher.SchoolTeachers.Any())
                        contextPrimary.SchoolTeachers.RemoveRange(teacher.SchoolTeachers);
                    teacher.IsDeleted = true;
                }

                item.Person.IsDeleted = true;

                // delete schools for user
                if (item.Person.SchoolPeople != null && item.Person.SchoolPeople.Any())
                    contextPrimary.SchoolPeople.RemoveRange(item.Person.SchoolPeople);

                // delete system access for user
                if (item.UserSystemAccessUsers != null && item.UserSystemAccessUsers.Any())
                    contextPrimary.UserSystemAccesses.RemoveRange(item.UserSystemAccessUsers);

                //delete user-roles for user
                if (item.UserRole_Memberships != null && item.UserRole_Memberships.Any())
                    contextPrimary.UserRole_Memberships.RemoveRange(item.UserRole_Memberships);

                // delete group memberships for user
                if (item.UserGroupMembershipUsers != null && item.UserGroupMembershipUsers.Any())
                    contextPrimary.UserGroupMemberships.RemoveRange(item.UserGroupMembershipUsers);

                // delete user sessions for users
                if (item.UserSessions != null && item.UserSessions.Any())
                    contextPrimary.UserSessions.RemoveRange(item.UserSessions);

                // This runs one auth query per user inside the loop.
                var multiSiteUser = await context.MultiSiteUsers.FirstOrDefaultAsync(a => a.UserID == item.UserID);
                var authUser = authUsers.FirstOrDefault(a => a.UserID == item.UserID);

                if (authUser != null)
                {
                    // A count of zero also takes this branch, so an account with no school link is
                    // removed entirely.
                    if (authUser.Schools.Count() <= 1)
                    {
                        if (authUser.UserSessions != null && authUser.UserSessions.Any())
                            context.UserSessions.RemoveRange(authUser.UserSessions);
                        // The sessions, the user and the multi-site record are all marked in the
                        // same auth context, so they are saved together at the end.
                        context.Users.Remove(authUser);
                        if (multiSiteUser != null)
                            context.MultiSiteUsers.Remove(multiSiteUser);
                    }
                    else
                    {
                        // If the account has no link to schoolId, this user's auth data is left
                        // unchanged.
                        var schoolLink = authUser.Schools.FirstOrDefault(s => s.SchoolID == schoolId);
                        if (schoolLink != null)
                            authUser.Schools.Remove(schoolLink);
                    }
                }
            }

            // Logging runs before either save and is given the primary context, so it sees the
            // pending changes. Entries are labelled with the person's first and last name.
            await Logging.Log.MultiLog(Log.Operation.Delete, Log.DataType.User, null, null, "UserID", null, "{Person.FirstName} {Person.LastName}", "Username", "Username", users, requestorId, schoolId, contextPrimary);

            // The two saves are separate calls. If the auth save fails, the primary changes are
            // already committed.
            await contextPrimary.SaveChangesAsync();
            await context.SaveChangesAsync();
        }
    }
}
