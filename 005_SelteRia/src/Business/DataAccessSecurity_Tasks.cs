using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Task = System.Threading.Tasks.Task;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
    /// <summary>
    /// Returns normally when access is allowed and throws UnauthorizedAccessException otherwise.
    /// </summary>
    public async Task CheckEmailActionAccess(IEnumerable<int> ids, int requestorId)
    {
        // An empty list passes without the admin lookup or any database query.
        if (ids.Any())
        {
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    // Refused if any listed action's task belongs to a school not linked to the
                    // requestor's person; IDs matching no action select no row and never cause
                    // refusal.
                    if (await db.Tasks_EmailActions.Where(p => ids.Contains(p.ID) &&
                                                               !db.SchoolPeople.Join(db.Users,
                                                                       u => u.PersonID,
                                                                       v => v.PersonID,
                                                                       (u, v) => new { u, v })
                                                                   .Where(v => v.v.UserID == requestorId)
                                                                   .Select(u => u.u.SchoolID)
                                                                   .Contains(p.Task.SchoolID))
                            .AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the email actions {ArrayToString(ids)}");
                }
            }
        }
    }
}
