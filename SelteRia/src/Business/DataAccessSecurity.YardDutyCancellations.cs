/*
 * Checks whether a requesting user may access a set of yard duty cancellation records and throws
 * if not. Admins always pass; others pass only if each cancellation's calendar school is linked to
 * them.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task DataAccessSecurityYardDutyCancellation(IEnumerable<int> ids, int requestorId)
        {
            // Empty input returns at once, with no admin or database lookup.
            if (ids.Any())
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                    // Schools are found by joining SchoolPeople to Users on person id for the
                    // requestor. A single record outside them denies the whole set.
                    bool denied = await db.DO_YardDutyCancellations.Where(p => ids.Contains(p.Id) && !db.SchoolPeople.Join(
                            db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new
                            {
                                u,
                                v
                            }).Where(pair => pair.v.UserID == requestorId).Select(pair => pair.u.SchoolID).Contains(p.Calendar.SchoolID)).AnyAsync();
                    if (denied)
                    {
                        throw new UnauthorizedAccessException($"You do not have access to the yard duty cancellations {ArrayToString(ids)}");
                    }
                }
            }
        }
    }
}
