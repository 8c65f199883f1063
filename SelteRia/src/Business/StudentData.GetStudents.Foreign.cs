/*
 * Lists a school's current students as ID and SSID pairs once the requestor's access to the school
 * has been checked. Rows come from the school-student link joined to the student table, and
 * recycled, deleted and archived students are left out.
 */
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
        public async Task<IEnumerable<Student>> GetStudents(int schoolId, int requestorId)
        {
            // The check is awaited before the context is created, so the query only runs after it
            // has completed.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using var primaryContext = new TDSContext(TDSContext.ConnectionType.Primary, editTracking: false);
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
                            // Only these two columns are selected. The join does not remove
                            // duplicates, so a student linked to the school twice appears twice.
                            b.StudentID,
                            b.SSID
                        }
                    ).ToArrayAsync();


                // This Select runs over the array already fetched, so it stays usable after the
                // context is disposed.
                return query.Select(a => new Student()
                {
                    StudentID = a.StudentID,
                    SSID = a.SSID
                });
            }
        }

    }
}
