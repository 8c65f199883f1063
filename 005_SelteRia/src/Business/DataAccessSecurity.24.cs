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
            using var db = new TDSContext();
            // Passes only when a VDOFUsers row links this user to that exact name.
            if (await db.VDOFUsers.Where(p => p.UserID == requestorId && dofName == p.DOFName).AnyAsync()) return;
            else throw new UnauthorizedAccessException($"You do not have access to the dof {dofName}");
        }
    }
}
