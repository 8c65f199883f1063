/*
 * Verifies that a requestor may act on a set of email templates, and throws
 * UnauthorizedAccessException if not. Admins and empty id lists pass without touching the
 * database. Otherwise a single query looks for any requested template bound to a school the
 * requestor's person record is not linked to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task HasAccessToEmailTemplates(IEnumerable<int> ids, int requestorId)
        {
            // The admin lookup runs only when ids is non-empty, because && short-circuits.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                // Templates with a null SchoolId are never flagged. A template is flagged when its
                // school is absent from the SchoolPeople rows joined to the requestor's user
                // through PersonID.
                bool hasInvalidAccess = await db.EmailTemplates
                    .Where(p => ids.Contains(p.Id) && p.SchoolId != null &&
                        !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                            .Where(pair => pair.v.UserID == requestorId)
                            .Select(pair => pair.u.SchoolID).Contains(p.SchoolId.Value))
                    .Select(p => p.Id)
                    .AnyAsync();
                if (hasInvalidAccess) throw new UnauthorizedAccessException($"You do not have access to the email templates {ArrayToString(ids)}");
            }
        }
    }
}
