/*
 * Checks whether a requestor may act on a set of announcements, returning normally if allowed and
 * throwing UnauthorizedAccessException if not. Admins skip the database query.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task UserHasAccessToAnnouncements(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns at once, with no admin lookup or query.
            if (ids.Any())
            {
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

                if (hasAdmin == false)
                {
                    using (TDSContext db = new(TDSContext.ConnectionType.Primary))
                    {
                        // Only existing rows owned by another account deny access, so ids missing
                        // from the table pass.
                        bool denied = await db.Announcements.Where(p => ids.Contains(p.ID) && p.AccountID != requestorId).AnyAsync();
                        if (denied)
                            throw new UnauthorizedAccessException($"You do not have access to the announcements {ArrayToString(ids)}");
                    }
                }
            }
        }
    }
}
