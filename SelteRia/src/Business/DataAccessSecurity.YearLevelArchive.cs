using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
    /// <summary>
    /// Check if a user has access to the Archive_YearLevels.
    /// </summary>
    /// <param name="ids">The ids of the Archive_YearLevels to check.</param>
    /// <param name="requestorId">Info about the requestor</param>
    /// <exception cref="UnauthorizedAccessException">Thrown when the current user does not have access to the provided Archive_YearLevels.</exception>
    public async System.Threading.Tasks.Task CheckAccessArchiveLevel(IEnumerable<int> ids, int requestorId)
    {
        // An empty id list returns at once, with no admin lookup or database query.
        if (ids.Any())
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
            if (!hasAdmin)
            {
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Finds any requested year level whose archive belongs to a school not linked
                    // to the requestor's person. Ids with no matching row, or no joined
                    // Archive_TDs row, never cause a refusal.
                    if (await db.Archive_YearLevels
                        .Join(db.Archive_TDs, p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q })
                        .Where(h => ids.Contains(h.p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                            .Where(h__TransparentIdentifier0 => h__TransparentIdentifier0.v.UserID == requestorId)
                            .Select(h__TransparentIdentifier0 => h__TransparentIdentifier0.u.SchoolID)
                            .Contains(h.q.SchoolID))
                        .Select(h => h.p.ID)
                        .AnyAsync())
                    {
                        // One unlinked archive refuses the whole request; the message lists every
                        // requested id.
                        throw new UnauthorizedAccessException($"You do not have access to the Year Level Archives {ArrayToString(ids)}");
                    }
                }
            }
        }
    }
}
