/*
 * Lets a non-admin requestor reach only bulletin messages whose calendar belongs to one of the
 * requestor's schools, and throws otherwise.
 */
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System.Linq;
using SelteRia.DBData.Primary;
using System;

namespace SelteRia.Business 
{
    public partial class DataAccessSecurity
    {
        #region Check Functions ************************

        /// <summary>
        /// Returns normally when access holds and throws otherwise.
        /// </summary>
        public static async Task CanAccessBulletin(System.Collections.Generic.IEnumerable<int> ids, int requestorId)
        {
            // An empty id set skips the admin lookup and the query.
            if (ids.Any())
            {
                bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin)
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                    // Finds any requested message outside the requestor's schools, got by joining
                    // SchoolPeople to Users on PersonID; ids with no stored message match nothing
                    // and pass.
                    bool any = await db.DO_BulletinMessages.Where(p =>
                        ids.Contains(p.Id) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(h => h.v.UserID == requestorId).Select(h => h.u.SchoolID).Contains(p.Calendar.SchoolID)).AnyAsync();
                    if (any)
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the bulletin messages {0}", ArrayToString(ids)));
                }
            }
        }

    }

        #endregion Check Functions ****************
}
