/*
 * Returns a school's students whose codes are in the given list, skipping recycled, deleted or
 * archived ones, after checking the requestor's access to the school. Related person data is
 * loaded eagerly before Model.Student.Projection shapes each result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class StudentData
    {
        public static async Task<IEnumerable<Model.Student>> GetStudentListForCodes(IEnumerable<string> codes, int schoolId, int requestorId)
        {
            // Runs before the context opens, so nothing is queried until the check completes.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            // Disposed on return; ToArrayAsync materializes the results first.
            await using var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary);

            // Include of Student and Person is repeated so each ThenInclude chain starts its own
            // path. Repeated codes don't duplicate rows, and empty codes yields an empty array.
            return await ctx.SchoolStudents
                .Include(a => a.Student)
                .Include(a => a.Student.Person)
                .ThenInclude(a => a.PersonEmailAddresses)
                .ThenInclude(a => a.EmailAddress)
                .Include(a => a.Student)
                .Include(a => a.Student.Person)
                .ThenInclude(a => a.PersonAddresses)
                .ThenInclude(a => a.Address)
                .Include(a => a.Student)
                .Include(a => a.Student.Person)
                .ThenInclude(a => a.PersonNumbers)
                .ThenInclude(a => a.Number)
                .Include(a => a.Student)
                .Include(a => a.Student.Person)
                .ThenInclude(a => a.Users)
                .Where(a => a.SchoolID == schoolId
                            &&
                            !a.Student.RecycledOn.HasValue && !a.Student.IsDeleted &&
                            !a.Student.IsArchived
                            && codes.Contains(a.Student.Code))
                .Select(a => a.Student)
                .Select(Model.Student.Projection)
                .ToArrayAsync();
        }
    }
}
