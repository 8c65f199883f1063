using AutoMapper;
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System.Collections;
using System.Security.Permissions;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model;
using static SelteRia.Logging.Log;
using static SelteRia.Model.User;

namespace SelteRia.Business
{
    public partial class StudentData
    {
        /// <summary>
        /// schoolId only drives the order refresh. Access and deletion follow studentIds alone.
        /// </summary>
        private static async Task DeleteStudents(IEnumerable<int> studentIds, int schoolId, int requestorId)
        {
            // - First check that the user has access to do deletions across these students.
            // - If the list of students is empty, no deletions will actually occur.
            // - Note that to some extent, this ignores the specified schoolId and based on studentIds only.  Which should be fine.  School ID is mostlyl for permissions.
            await DataAccessSecurity.CheckStudentAccess(studentIds, requestorId);

            List<NORLAVEX_Student> tdsStudents = [];

            // Manually delete data across databases that can't be deleted via cascade, even soft delete
            using var context = new TDSContext(TDSContext.ConnectionType.Primary, track: false, migrationLevelCheck: true);

            using var authContext = await AuthContext.GetContext(false);

            {
                // An empty or unmatched ID list loads nothing, but logging and the order refresh
                // below still run.
                var students = await context.Students
                    .Include(a => a.Person).ThenInclude(a => a.Users).ThenInclude(a => a.UserRole_Memberships)
                    .Include(a => a.Person).ThenInclude(a => a.SchoolPeople)
                    .Include(a => a.SchoolStudents)  // by default Include loads items across all schools
                        .Where(a => studentIds.Contains(a.StudentID))
                        .ToArrayAsync();

                // This is a deferred query over the loaded students, so the auth lookup below
                // sends their user IDs as an IN list. With no students it matches no rows.
                var allUserIds = students.SelectMany(a => a.Person.Users).Select(a => a.UserID);

                var allUsers = await authContext.Users
                    .Where(a => allUserIds.Contains(a.UserID))
                    .ToArrayAsync();


                foreach (var student in students)
                {
                    // Students, people and users are soft-deleted by flag, while their join rows
                    // are removed outright.
                    student.IsDeleted = true;

                    // Delete the associated SchoolStudent join records
                    if (student.SchoolStudents?.Any() == true)
                        context.SchoolStudents.RemoveRange(student.SchoolStudents);


                    // Delete the associated Person record
                    student.Person.IsDeleted = true;


                    // Delete the associated SchoolPerson join records
                    if (student.Person.SchoolPeople?.Any() == true)
                        context.SchoolPeople.RemoveRange(student.Person.SchoolPeople);


                    foreach (var user in student.Person.Users)
                    {
                        user.IsDeleted = true;

                        // Delete the associated UserRole_Membership join records
                        if (user.UserRole_Memberships?.Any() == true)
                            context.UserRole_Memberships.RemoveRange(user.UserRole_Memberships);


                        // Delete the associated User record
                        var authUser = allUsers.FirstOrDefault(a => a.UserID == user.UserID);
                        // A primary user with no matching auth row is still soft-deleted here.
                        // Only the auth removal is skipped.
                        if (authUser != null)
                            authContext.Users.Remove(authUser);
                    }
                }


                // The two contexts save separately. The auth deletions are only attempted after
                // the primary save has completed.
                await context.SaveChangesAsync();
                await authContext.SaveChangesAsync();


                // Log
                await Log.MultiLog(Operation.Delete, DataType.Student, null, null, "StudentID", "{Person.FirstName} {Person.LastName}", "Code", "Code", students, requestorId, context);
            }

            // Update cached school order-by values
            await UpdateOrders(schoolId, requestorId, null);
        }



        /// <summary>
        /// The filter must stay the same as in GetStudents so the count matches the list. Each
        /// SchoolStudent row at this school counts once.
        /// </summary>
        public async Task<int> GetStudentsCount(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using var primaryContext = new TDSContext(TDSContext.ConnectionType.Primary, track: false, migrationLevelCheck: true);
            {
                // Get all Students
                return await (
                        from a in primaryContext.SchoolStudents
                        join b in primaryContext.Students on a.StudentID equals b.StudentID
                        where a.SchoolID == schoolId
                           && !(b.RecycledOn.HasValue)
                           && !(b.IsDeleted)
                           && !(b.IsArchived)

                        select a
                    ).CountAsync();
            }
        }

        public async Task<IEnumerable<Student>> GetStudents(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using var primaryContext = new TDSContext(TDSContext.ConnectionType.Primary, track: false, migrationLevelCheck: true);
            {
                // Get all Students
                var query =
                    await (
                        from a in primaryContext.SchoolStudents
                        join b in primaryContext.Students on a.StudentID equals b.StudentID
                        where a.SchoolID == schoolId
                           && !(b.RecycledOn.HasValue)
                           && !(b.IsDeleted)
                           && !(b.IsArchived)

                        select new
                        {
                            // Only StudentID and SSID are loaded, so every other Student property
                            // keeps its default.
                            b.StudentID,
                            b.SSID
                        }
                    ).ToArrayAsync();


                // The rows were already materialized by ToArrayAsync, so this lazy projection
                // stays usable after the context is disposed.
                return query.Select(a => new Student()
                {
                    StudentID = a.StudentID,
                    SSID = a.SSID
                });
            }
        }
    }
}
