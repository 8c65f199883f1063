/*
 * Rejects access to TT files unless the requestor is an admin, or administers the school of the
 * user who owns each file. Otherwise it throws an UnauthorizedAccessException that lists the ids.
 */
using SelteRia.DBData.Primary.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Data.SqlClient;
using System.Data;
using SelteRia.DBData.Primary;
using System.ComponentModel.DataAnnotations;
using System.Reflection.PortableExecutable;
using ZenvaFen;
using System.Reflection.Metadata.Ecma335;
using AutoMapper.Internal;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckTTFileAllowed(IEnumerable<long> ids, int requestorId)
        {
            // Only files that exist are checked. An id with no TT_Files row yields no row, so it
            // never causes the throw. An empty list skips every query.
            if (ids.Any())
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                    using (TDSContext db = new TDSContext())
                        if (await db.TT_Files.Include(p => p.User).Where(p => ids.Contains(p.ID) && !(from u in db.SchoolPeople join v in db.Users on u.PersonID equals v.PersonID where v.UserID == requestorId && u.Role == Role.Administrator select u.SchoolID).Contains(p.User.SchoolID)).AnyAsync())
                            throw new UnauthorizedAccessException(String.Format($"You do not have access to the TT File {ArrayToString(ids)}"));
        }
    }
}
