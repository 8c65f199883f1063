/*
 * Throws UnauthorizedAccessException when any requested yard duty session belongs to a school the
 * requestor is not linked to; admins and empty id lists pass without a session query.
 */
using SelteRia.Business;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using System.Text.Json;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task AccessTTYardDutySession(IEnumerable<long> ids, int requestorId)
        {
            // An empty ids list stops here, before the admin lookup or any database work.
            if (ids.Any() && !(await AuthenticationData.CheckHasAdmin(requestorId)))
            {
                using var db = new TDSContext();

                // The requestor's schools come from joining SchoolPeople to Users on PersonID; ids
                // with no matching session row are never flagged.
                if (await db.TT_YardDutySessions.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.TT_File.SchoolID)).AnyAsync())
                    throw new UnauthorizedAccessException($"You do not have access to the TT Yard Duty Session { DataAccessSecurity.ArrayToString(ids) }");
            }

        }

    }
}
