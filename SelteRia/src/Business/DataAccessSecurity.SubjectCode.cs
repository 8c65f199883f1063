/*
 * Throws UnauthorizedAccessException unless the requestor may use the given subject, and returns
 * normally otherwise, so callers use the exception as the denial signal. Admins pass without any
 * database query. Everyone else needs a CheckOrganizationAccess row whose UserID and SubjectCode
 * both match.
 */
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

        public async static Task CheckSubject(string subjectCode, int requestorId)
        {
            var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
            if (!hasAdmin)
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {

                    // Counts every access row for the user, whatever the subject; a user with zero
                    // rows is denied at the else branch without running the subject query.
                    var accessableSubjectCount = await db.CheckOrganizationAccess.Where(c => c.UserID == requestorId).CountAsync();
                    if (accessableSubjectCount > 0)
                    {
                        // Hit DB to check requestorId has access to the given subject 
                        var hasSubjectAccess = await db.CheckOrganizationAccess
                         .AnyAsync(c => c.UserID == requestorId
                                && c.SubjectCode == subjectCode);

                        if (!hasSubjectAccess)
                        {
                            // Both denial paths throw the same message.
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
