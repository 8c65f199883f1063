/*
 * Archives a batch of students once the requestor's access to them has been checked. It loads each
 * student with person, school links, users and role memberships from the primary context, plus the
 * matching users from the separate auth context. It then flags students and persons as archived,
 * soft-deletes their users, and removes school links, role memberships and auth users. It writes
 * the log entries, saves the primary context and then the auth context, and finally updates orders
 * for the school.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using SelteRia.DBData;
using SelteRia.Logging;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Authentication;
using ZenvaFen;
using Microsoft.EntityFrameworkCore;
using static SelteRia.Business.ImportExport;

namespace SelteRia.Business
{
    public partial class StudentData
    {
        /// <summary>
        /// requestorId is stamped as EditedBy and passed to logging and UpdateOrders; schoolId is
        /// used only for UpdateOrders.
        /// </summary>
        public static async Task ArchiveStudents(IEnumerable<int> studentIds, int schoolId, int requestorId)
        {
            // The access check runs before either context is opened.
            await DataAccessSecurity.CheckStudentAccess(studentIds, requestorId);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            using (var authDb = await AuthContext.GetContext())
            {
                
                // get all Students
                var allStudents = await db.Students
                    .Include(a => a.Person).ThenInclude(a => a.SchoolPeople)
                    .Include(a => a.Person).ThenInclude(a => a.Users).ThenInclude(a => a.UserRole_Memberships)
                    .Include(a => a.SchoolStudents)
                    .Where(a => studentIds.Contains(a.StudentID))
                    .ToArrayAsync();
                // User IDs are cast to long so they can be compared with the auth store's UserID.
                var allUserIds = allStudents
                    .SelectMany(a => a.Person?.Users)
                    .Select(a => (long)a.UserID);
                // Auth users are fetched in one query, so the loop can match them in memory.
                var allAuthUsers = await authDb.Users
                    .Where(a => allUserIds.Contains(a.UserID))
                    .ToArrayAsync();

                foreach (var student in allStudents)
                {

                    student.EditedBy = requestorId;
                    // The timestamp is in UTC.
                    student.EditedOn = DateTime.UtcNow;
                    student.IsArchived = true;
                    student.Person.IsArchived = true;
                    
                    // Comparing with true also covers a null collection.
                    if (student.Person.SchoolPeople?.Any() == true)
                        db.SchoolPeople.RemoveRange(student.Person.SchoolPeople);

                    // remove user's role memberships
                    foreach (var user in student.Person.Users)
                    {
                        // Primary user rows are only flagged, while the matching auth rows below
                        // are removed outright.
                        user.IsDeleted = true;

                        

                        if (user.UserRole_Memberships?.Any() == true)
                            db.UserRole_Memberships.RemoveRange(user.UserRole_Memberships);

                        // check auth context (since this is another DBContext)
                        // if auth user exists, remove it as well
                        var authUser =  allAuthUsers.FirstOrDefault(a=>a.UserID == user.UserID);
                        // A primary user may have no auth row, in which case nothing is removed.
                        if (authUser != null)
                            authDb.Users.Remove(authUser);
                    }
                }

                // The log entries are added to the primary context and saved with the archive.
                await Logging.Log.MultiLog(Logging.Log.Operation.Archive, Logging.Log.DataType.Student,null,null,"StudentID", "{Person.FirstName} {Person.LastName}", "Code", "Code", allStudents, requestorId, db);

                // remove students
                await db.SaveChangesAsync();
                // Each context commits only its own changes, so this save follows the primary one
                // as a separate step.
                await authDb.SaveChangesAsync();
            }

            // update orders
            await UpdateOrders(schoolId, requestorId);
        }
    }
}
