/*
 * Archives a set of teachers for a requesting user. After an access check, it loads each teacher
 * with their person, school links, user accounts and role memberships, flags teachers and persons
 * as archived and users as deleted, removes school links and role memberships, and deletes the
 * matching accounts from the authentication database. Logging, both saves and the school's
 * reordering follow in that order.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.Logging;
using static SelteRia.Logging.Log;
using System.Data;
using SelteRia.Model;
using System.Net.NetworkInformation;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Authentication;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class TeacherData
    {
        public static async Task ArchiveTeachers(IEnumerable<int> teacherIds, int schoolId, int requestorId)
        {
            // The access check runs before either context is opened or any data is loaded.
            await DataAccessSecurity.CheckTeacherAccess(teacherIds, requestorId);

            List<TDS_Teacher> teacherUpdates = new List<TDS_Teacher>();

            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary))
            using (AuthContext authContext = await AuthContext.GetContext(false))
            {

                var teachers = await context.Teachers
                    .Include(a => a.Person).ThenInclude(a => a.SchoolPeople)
                    .Include(a => a.Person).ThenInclude(a => a.Users).ThenInclude(a => a.UserRole_Memberships)
                    .Include(a => a.SchoolTeachers)
                    .Where(a => teacherIds.Contains(a.TeacherID)).ToArrayAsync();
                // This is deferred: the user ids are only enumerated when the auth query below
                // runs.
                var allUserIds = teachers.SelectMany(a => a.Person.Users).Select(a => a.UserID);
                var allAuthUsers = await authContext.Users.Where(a => allUserIds.Contains((int)a.UserID)) .ToArrayAsync();

                foreach (var item in teachers)
                {
                    item.EditedBy = requestorId;
                    item.EditedOn = DateTime.UtcNow;
                    item.IsArchived = true;
                    item.Person.IsArchived = true;
                    // School-person rows are deleted outright, while the teacher and person are
                    // only flagged as archived.
                    if (item.Person.SchoolPeople?.Any() == true) context.SchoolPeople.RemoveRange(item.Person.SchoolPeople);
                    foreach (var user in item.Person.Users)
                    {
                        user.IsDeleted = true;
                        if (user.UserRole_Memberships?.Any() == true) context.UserRole_Memberships.RemoveRange(user.UserRole_Memberships);
                        // now, remove the person's user account FULLY from the AUTH table. They wouldn't want to use it anymore. 
                        var userToRemove = allAuthUsers.FirstOrDefault(a => a.UserID == user.UserID);
                        if(userToRemove is not null) authContext.Users.Remove(userToRemove);
                    }
                    
                }


                // The log runs before SaveChangesAsync, so it sees the teachers with their pending
                // changes.
                await Log.MultiLog(Operation.Archive, DataType.Teacher, null, null, nameof(SelteRia.DBData.Primary.Model.Teacher.TeacherID), "{Person.FirstName} {Person.LastName}", "Code", nameof(SelteRia.DBData.Primary.Model.Teacher.Code), teachers, requestorId, context);

                // The primary database is saved first, then the auth deletions, each as its own
                // save.
                await context.SaveChangesAsync();
                await authContext.SaveChangesAsync();
            }

            // Runs after both contexts are disposed.
            await TeacherData.UpdateOrders(schoolId, requestorId);
        }
    }
}
