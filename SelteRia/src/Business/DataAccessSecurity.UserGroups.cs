/*
 * Throws UnauthorizedAccessException when a requestor may not use some of the given user groups.
 * Empty lists and admins pass; anyone else fails if any listed group belongs to a school they are
 * not linked to.
 */
namespace SelteRia.Business;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

public partial class DataAccessSecurity
{
    public static async Task RequireAccessToUserGroups(int id, int requestorId) => await RequireAccessToUserGroups(new int[] { id }, requestorId);
    public static async Task RequireAccessToUserGroups(IEnumerable<int> ids, int requestorId)
    {
        // An empty list returns at once, with no admin check or query.
        if (ids.Any())
        {
            var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
            if (!isAdmin)
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary);

                //  A school-bound user group is only accessible to people of that school
                if (await db.UserGroups.Where((p) => ids.Contains(p.ID) && p.SchoolID != 0
                    && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                        .Where(h => h.v.UserID == requestorId)
                        .Select(h => h.u.SchoolID)
                        .Contains(p.SchoolID)
                ).AnyAsync()) throw new UnauthorizedAccessException($"You do not have access to the user group {ArrayToString(ids)}");
            }
        }
    }
}
