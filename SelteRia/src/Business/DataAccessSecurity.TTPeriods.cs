/*
 * Checks that a user may access a set of TT periods, throwing UnauthorizedAccessException when
 * they may not. Admins pass outright, and anyone else must be linked through SchoolPeople to the
 * school of each period's TT_File.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        #region Core

        public static async Task ConfirmTTPeriodIDs(IEnumerable<long> ids, int requestorId)
        {
            // An empty id list returns at once, with no admin lookup or database query.
            if(ids.Any())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin)
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // A single query looks for any requested period whose file's school is not
                        // one of the requestor's schools. Ids that match no period never cause a
                        // throw.
                        if (await db.TT_Periods.Where(p => ids.Contains(p.ID) && !(from u in db.SchoolPeople
                                                                                    join v in db.Users on u.PersonID equals v.PersonID
                                                                                    where v.UserID.Equals(requestorId)
                                                                                    select u.SchoolID).Contains(p.TT_File.SchoolID)).AnyAsync())
                            throw new UnauthorizedAccessException(String.Format("You do not have access to the TT Period {0}", ArrayToString(ids)));
                    }
                }
            }
        }
        #endregion
    }
}
