using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        // Check if requestor has access to the subject
        public async static Task CheckSubject(IEnumerable<int> ids, int requestorId)
        {
            // An empty list returns without the admin lookup or any query, so it never throws.
            if (ids.Any())
            {
                // Administrators skip the school check entirely.
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Refuses the whole batch if even one requested subject belongs to a
                        // school the requestor is not linked to, through SchoolPeople joined to
                        // Users on PersonID. IDs that match no subject produce no row, so they
                        // never cause a refusal.
                        var invalidSubject = await db.Subjects.AnyAsync((p) => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users,
                                        u => u.PersonID,
                                        v => v.PersonID,
                                        (u, v) => new { u, v }).Where(pair => pair.v.UserID == requestorId)
                                .Select(pair => pair.u.SchoolID).Contains(p.SchoolID));
                        if (invalidSubject)
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the subject {0}", ArrayToString(ids)));
                    }
                }
            }
        }

        public async static Task CheckSubject(string subjectCode, int requestorId)
        {
            var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
            if (!hasAdmin)
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {

                    // A requestor with no access rows at all is always refused by the else branch
                    // below.
                    var accessableSubjectCount = await db.CheckOrganizationAccess.Where(c => c.UserID == requestorId).CountAsync();
                    if (accessableSubjectCount > 0)
                    {
                        // Hit DB to check requestorId has access to the given subject 
                        var hasSubjectAccess = await db.CheckOrganizationAccess
                         .AnyAsync(c => c.UserID == requestorId
                                && c.SubjectCode == subjectCode);

                        if (!hasSubjectAccess)
                        {
                            throw new UnauthorizedAccessException("You do not have access to the subject {0}".FormatString(subjectCode));
                        }
                    }
                    else
                    {
                        throw new UnauthorizedAccessException("You do not have access to the subject {0}".FormatString(subjectCode));
                    }
                }
            }
        }
    }
}
