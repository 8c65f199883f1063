using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
    public static async Task RestrictDofAccessAsync(int id, int requestorId) => await RestrictDofAccessAsync(new int[] { id }, requestorId);
    public static async Task RestrictDofAccessAsync(IEnumerable<int> ids, int requestorId = 0)
    {
        // Empty ids or an administrator skip all checks.
        if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
        {
            using var db = new TDSContext();
            // Refuses when any requested DOF has a school not linked to the requestor's person;
            // ids matching no DOF never cause refusal.
            if (await db.DOFs.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(h => h.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID)).AnyAsync())
            throw new UnauthorizedAccessException($"You do not have access to the dof {ArrayToString(ids)}");
        }
    }

    public static async Task RestrictDofAccessByNameAsync(string dofName, int requestorId = 0)
    {
        if (dofName.HasValue() && !await AuthenticationData.CheckHasAdmin(requestorId))
        {
            using var db = new TDSContext();
            // Passes only when a VDOFUsers row links this user to that exact name.
            if (await db.VDOFUsers.Where(p => p.UserID == requestorId && dofName == p.DOFName).AnyAsync()) return;
            else throw new UnauthorizedAccessException($"You do not have access to the dof {dofName}");
        }
    }
}
