/*
 * Soft-deletes teachers along with their person and user records, and counts or lists the teachers
 * at a school. Each public method checks the requestor's access first, then opens its own primary
 * context. Delete also opens the authentication context. It flags primary rows as deleted, removes
 * their link rows, hard-deletes the matching authentication users, then saves the primary context
 * before the authentication one. It then logs and reorders. The two read methods only query and
 * project.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;

namespace SelteRia.Business
{
    public partial class TeacherData
    {
        /// <summary>
        /// IDs that match no teacher are skipped without error. An empty list still saves, logs no
        /// items and reorders the school.
        /// </summary>
        public static async Task Delete(IEnumerable<int> teacherIds, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckTeacherAccess(teacherIds, requestorId);

            using TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary);
            using AuthContext authContext = await AuthContext.GetContext();

            // Person, SchoolPeople, Users, memberships and school links are loaded eagerly because
            // the loop below changes or removes them, and the log reads the person's names.
            Teacher[] dbTeachers =
                await context.Teachers
                    .Include(a => a.Person)
                    .ThenInclude(a => a.SchoolPeople)
                    .Include(a => a.Person)
                    .ThenInclude(a => a.Users)
                    .ThenInclude(a => a.UserRole_Memberships)
                    .Include(a => a.SchoolTeachers)
                    .Where(a => teacherIds.Contains(a.TeacherID))
                    .ToArrayAsync();
            // Gathers the user IDs from every loaded person so the auth users come back in one
            // query rather than one per user.
            List<long> allUserIds = dbTeachers.SelectMany(a => a.Person.Users).Select(a => (long)a.UserID).ToList();
            var dbUsers = await authContext.Users
                .Where(a => allUserIds.Contains(a.UserID))
                .ToArrayAsync();
            foreach (var dbTeacher in dbTeachers)
            {
                // Soft delete Teacher and remove its School associations
                dbTeacher.IsDeleted = true;
                // Comparing with == true skips collections that are null as well as empty ones.
                if (dbTeacher.SchoolTeachers?.Any() == true) context.SchoolTeachers.RemoveRange(dbTeacher.SchoolTeachers);

                // Soft delete Associated Person(s) and Users
                dbTeacher.Person.IsDeleted = true;
                if (dbTeacher.Person.SchoolPeople?.Any() == true) context.SchoolPeople.RemoveRange(dbTeacher.Person.SchoolPeople);
                foreach (var user in dbTeacher.Person.Users)
                {
                    user.IsDeleted = true;
                    if (user.UserRole_Memberships?.Any() == true) context.UserRole_Memberships.RemoveRange(user.UserRole_Memberships);


                    // Remove User from Users table in auth database.
                    var authUser = dbUsers.FirstOrDefault(a => a.UserID == user.UserID);
                    // A user with no row in the auth database is still soft-deleted in the primary
                    // database.
                    if (authUser != null) authContext.Users.Remove(authUser);

                }
            }
            // The primary context is saved first, so the auth removals are written only if that
            // save completes.
            await context.SaveChangesAsync();
            await authContext.SaveChangesAsync();

            await Log.MultiLog(Log.Operation.Delete, Log.DataType.Teacher, idField: "TeacherID", nameField: "{Person.FirstName} {Person.LastName}", codeField: null, fieldName: null, items: dbTeachers, userId: requestorId);

            // Reset the order number
            await UpdateOrders(schoolId, requestorId);
        }

        /// <summary>
        /// Gets the number of active teachers at a particular school.
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public static async Task<int> GetTeacherCount(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary);
            // Counts link rows for the school whose teacher is not recycled, not deleted and not
            // archived; a null flag counts as not set.
            int record = await context.SchoolTeachers
                .Join(context.Teachers, a => a.TeacherID, b => b.TeacherID,
                (a, b) => new { a, b }).Where(x => x.a.SchoolID == schoolId && x.b.RecycledOn == null && x.b.IsDeleted != true && x.b.IsArchived != true)
                .Select(x => x.a).CountAsync();

            return record;
        }

        /// <summary>
        /// Gets all teachers at a particular school.
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.Teacher>> GetTeachers(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary);
            // Membership here comes from SchoolPeople rather than SchoolTeachers, and the only
            // status filter is the person's RecycledOn.
            Model.Teacher[] teachers = await context.Teachers.Where(a => a.Person.SchoolPeople.Any(b => b.SchoolID == schoolId) && a.Person.RecycledOn == null)
                .Select(Model.Teacher.Projection)
                .ToArrayAsync();

            return teachers;
        }
    }
}
