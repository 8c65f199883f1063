/*
 * Checks by school whether a user may act on ST file and ST administration records. When
 * CheckHasAdmin returns false for the requestor, each method throws UnauthorizedAccessException if
 * any requested row belongs to a school the user's person is not linked to through SchoolPeople.
 * Both methods run the same query on different tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
    async public static Task ConfirmAccessSTFile(IEnumerable<int> ids, int requestorId)
    {
        // An empty ID list returns at once, with no admin check and no database call.
        if (ids.Any())
        {
            // When CheckHasAdmin returns true, the database query is skipped.
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Joins SchoolPeople to Users on PersonID to get the requestor's schools, then
                    // looks for any requested file outside them. For example, with files 1 and 2
                    // in schools A and B and a requestor linked only to A, file 2 matches and the
                    // call throws. IDs with no row never match.
                    if ((await db.ST_Files
                                .Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(pair => pair.v.UserID.Equals(requestorId)).Select(pair => pair.u.SchoolID).Contains(p.SchoolID))
                                .AnyAsync()))
                    {
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the ST file {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    }

    async public static Task ConfirmAccessST(IEnumerable<int> ids, int requestorId)
    {
        if (ids.Any())
        {
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Runs the same school check as for files, this time on ST_Administrations
                    // rows.
                    if ((await db.ST_Administrations
                                .Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(pair => pair.v.UserID.Equals(requestorId)).Select(pair => pair.u.SchoolID).Contains(p.SchoolID))
                                .AnyAsync()))
                    {
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the ST {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    }
}
