/*
 * Throws UnauthorizedAccessException when a non-admin requestor asks for teacher absence reasons
 * belonging to a school they are not linked to; admins and empty id lists return without querying
 * reasons.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
    public static async Task ValidateDOTeacherAbsenceReasonAccess(IEnumerable<int> ids, int requestorId)
    {
        if (ids.Any())
        {
            bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (isAdmin == false)
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

                // One query finds any requested reason whose SchoolID is outside the requestor's
                // schools (SchoolPeople joined to Users by PersonID); ids with no matching reason
                // row are never flagged.
                bool accessDenied = await db.DO_TeacherAbsenceReasons.Where(p =>
                        ids.Contains(p.Id) &&
                        !(from u in db.SchoolPeople
                          join v in db.Users on u.PersonID equals v.PersonID
                          where v.UserID == requestorId
                          select u.SchoolID).Contains(p.SchoolID.Value))
                    .AnyAsync();

                if (accessDenied)
                    throw new UnauthorizedAccessException(
                        $"You do not have access to the teacher absence reasons {ArrayToString(ids)}");
            }
        }
    }
}
