/*
 * Throws UnauthorizedAccessException unless the requestor is an admin or every requested archived
 * room's TD belongs to a school linked to the requestor.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Wraps one id in an array so single and batch checks share one rule.
        /// </summary>
        public static async Task AccessToArchiveRooms(int id, int requestorId) => await AccessToArchiveRooms(new int[] { id }, requestorId);
        public async static Task AccessToArchiveRooms(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns without an admin or database lookup.
            if (ids.Any())
            {
                var admin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!admin)
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                    // Looks for any requested room whose TD school is not among the requestor's
                    // schools; ids with no archive row match nothing, so they are not denied.
                    var denied = await db.Archive_Rooms.Join(db.Archive_TDs, u => u.Archive_TDID, v => v.ID, (u, v) => new { u, v })
                        .Where(q => ids.Contains(q.u.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                        .Where(q => q.v.UserID == requestorId)
                        .Select(r => r.u.SchoolID)
                        .Contains(q.v.SchoolID))
                        .Select(p => p.u.ID)
                        .AnyAsync();
                    if (denied)
                        throw new UnauthorizedAccessException($"You do not have access to the Room Archives {ArrayToString(ids)}");
                }
            }
        }
    }
}
