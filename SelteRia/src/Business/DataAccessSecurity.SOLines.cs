/*
 * Throws UnauthorizedAccessException unless a non-admin requestor belongs to the school of every
 * requested SO line; empty ID sets and admins return without querying lines.
 */
using Azure.Core;
using Azure.Messaging.ServiceBus;
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ZenvaFen;
using data = SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task VerifyGetSoLinePermission(IEnumerable<long> ids, int requestorId)
        {
            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // One server-side query: a line fails when its SO_File school is absent
                        // from the requestor's schools, joined SchoolPeople to Users by PersonID,
                        // so a single such line rejects the whole set.
                        var hasInvalidPermission = await db.SO_Lines.AnyAsync(p =>
                            ids.Contains(p.ID) && !db.SchoolPeople.Join(
                                    db.Users,
                                    u => u.PersonID,
                                    v => v.PersonID,
                                    (u, v) => new { u, v })
                                .Where(v => v.v.UserID == requestorId)
                                .Select(u => u.u.SchoolID).Contains(p.SO_File.SchoolID));

                        // The message lists every requested ID, not only the failing ones.
                        if (hasInvalidPermission)
                            throw new UnauthorizedAccessException($"You do not have access to the SO Line {ArrayToString(ids)}");
                    }
                }
            }
        }
    }
}
