/*
 * Counts a school's students that are not recycled, deleted or archived, after the requestor's
 * access to that school has been checked.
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


        /// <summary>
        /// The result counts joined link rows, so it equals the number of students only when each
        /// student has one link row per school.
        /// </summary>
        public async Task<int> GetStudentsCount(int schoolId, int requestorId)
        {
            // Awaited before the context opens, so the count is read only after this check
            // completes.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            // This is a primary-connection context without edit tracking because the query only
            // reads; the using declaration disposes it when the method returns.
            using var primaryContext = new TDSContext(TDSContext.ConnectionType.Primary, editTracking: false);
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

    }
}
