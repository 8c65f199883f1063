/*
 * Enforces school-based access to archived yard duty sessions and to the archived results attached
 * to them, throwing UnauthorizedAccessException when a non-admin asks for a forbidden row. Both
 * methods run in the same order: return on an empty id list, return for admins, then run one
 * existence query. That query links each archived session to its archived TD to find the school,
 * then checks it against the schools tied to the requestor through SchoolPeople and Users.
 */
using AutoMapper;
using HtmlAgilityPack;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Org.BouncyCastle.Math.EC.Multiplier;
using Org.BouncyCastle.Security;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ZenvaFen;
using Primary = SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public async static Task VerifyAnyRows_YardDutySession(IEnumerable<int> ids, int requestorId)
        {
            // With no ids the method returns at once, so neither the admin lookup nor the database
            // query runs.
            if (ids.Any())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin)
                {
                    using (var db = new Primary.TDSContext(Primary.TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Selects requested session ids whose archived TD sits in a school the
                        // requestor is not linked to. Ids matching no session yield no row, so
                        // they raise no error. Example: ids {5, 9} with the requestor linked to
                        // school 3; session 5 under school 3 yields nothing, while session 9 under
                        // school 7 yields a row.
                        var dutyForYardDutySession =
                            db.Archive_YardDutySessions
                            .Join(
                                db.Archive_TDs,
                                p => p.Archive_TDID,
                                q => q.ID,
                                (p, q) => new { p, q }
                            )
                            .Where(x =>
                                ids.Contains(x.p.ID)
                                && !db.SchoolPeople
                                    .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                    .Where(z => z.v.UserID == requestorId)
                                    .Select(y => y.u.SchoolID)
                                    .Contains(x.q.SchoolID)
                            )
                            .Select(x => x.p.ID);

                        // AnyAsync only tests whether one forbidden row exists, and the message
                        // lists every requested id, not just the forbidden ones.
                        var hasRows = await dutyForYardDutySession.AnyAsync();
                        if (hasRows)
                        {
                            throw new System.UnauthorizedAccessException($"You do not have access to the Yard Duty Sessions Archives {DataAccessSecurity.ArrayToString(ids)}");
                        }
                    }
                }
            }
        }

        public async static Task VerifyAnyRows_TDCFCResult(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin)
                {
                    using (var db = new Primary.TDSContext(Primary.TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Applies the same check keyed by result id. Sessions without an archived
                        // result are dropped by the null test, and a result is rejected when its
                        // session's school is outside the requestor's schools.
                        var dutyForTDCFCResult =
                            db.Archive_YardDutySessions
                            .Join(
                                db.Archive_TDs,
                                p => p.Archive_TDID,
                                q => q.ID,
                                (p, q) => new { p, q }
                            )
                            .Where(x =>
                                x.p.Archive_TDCFCResult != null
                                && ids.Contains(x.p.Archive_TDCFCResult.ID)
                                && !db.SchoolPeople
                                    .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                    .Where(z => z.v.UserID == requestorId)
                                    .Select(y => y.u.SchoolID)
                                    .Contains(x.q.SchoolID)
                            )
                            .Select(x => x.p.Archive_TDCFCResult.ID);

                        var hasRows = await dutyForTDCFCResult.AnyAsync();
                        if (hasRows)
                        {
                            throw new System.UnauthorizedAccessException($"You do not have access to the TDCFC Result Archives {DataAccessSecurity.ArrayToString(ids)}");
                        }
                    }
                }
            }
        }
    }
}
