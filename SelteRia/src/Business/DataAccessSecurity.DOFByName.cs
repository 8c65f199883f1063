/*
 * Refuses access to a DOF looked up by name unless the name is null or empty, the requestor is an
 * administrator, or a DOF with that name lies in one of the requestor's schools.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{

    public static async Task RestrictDofAccessByNameAsync(string dofName, int requestorId = 0)
    {
        if (!string.IsNullOrEmpty(dofName) && !await AuthenticationData.CheckHasAdmin(requestorId))
        {
            // Unlike the other checks, the context is built with the parameterless constructor.
            using var db = new TDSContext();
            // Passes only when a DOF of that exact name belongs to one of the requestor's schools.
            if (await db.DOFs.Where(p => p.Name == dofName && db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(h => h.v.UserID == requestorId).Select(h => h.u.SchoolID).Contains(p.SchoolID)).AnyAsync()) return;
            else throw new UnauthorizedAccessException($"You do not have access to the dof {dofName}");
        }
    }
}
