using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Completing without an exception grants access; a refusal is thrown.
        /// </summary>
        public static async Task CheckArchiveClassPermission(int id, int requestorId) => await CheckArchiveClassPermission(new int[] { id }, requestorId);
        public static async Task CheckArchiveClassPermission(IEnumerable<int> ids, int requestorId) 
        {
            // An empty id list passes without any lookup.
            if (ids.Any())
            {
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                    // Looks for any requested class whose archive's school is not among the
                    // schools linked to the requestor's person.
                    var denied = await db.Archive_Classes.Join(db.Archive_TDs, p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q })
                    .Where(m => ids.Contains(m.p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(n => n.v.UserID == requestorId).Select(n => n.u.SchoolID).Contains(m.q.SchoolID)).Select(m => m.p.ID).AnyAsync();
                    // One such class refuses the whole request.
                    if (denied)
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the Class Archives {0}", ArrayToString(ids)));
                }
            }
        }       
    }
}
