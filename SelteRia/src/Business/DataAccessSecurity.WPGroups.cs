/*
 * Checks that a requestor may use every WP group in a set of ids: admins pass at once, and anyone
 * else needs each group's file school to be among the schools linked to them through SchoolPeople
 * and Users, or an UnauthorizedAccessException is thrown.
 */
#pragma warning disable CA2000, CS8625, CS1712
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Nito.AsyncEx;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory.Database;


namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public async static Task CheckWPGroupIdsForAccess(IEnumerable<long> ids, int requestorId)
        {
            // An empty set returns without the admin check or any query.
            if (ids.Any())
            {
                //Admins have access to all groups
                bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

                if (!isAdmin)
                {
                    using (TDSContext db = new(TDSContext.ConnectionType.Primary))
                    {
                        // This is true when any requested group sits in a school the requestor
                        // lacks; for example, schools {3} with groups in schools 3 and 5 throws.
                        // Ids matching no group raise nothing.
                        if (await db.WP_Groups.AnyAsync(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.WP_File!.SchoolID)))
                        {
                            // The whole requested set goes into the message, not only the failing
                            // ids.
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the WP Group {0}", ArrayToString(ids)));
                        }
                    }
                }
            }
        }
    }
}
