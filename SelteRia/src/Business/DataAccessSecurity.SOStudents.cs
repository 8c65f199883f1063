/*
 * Denies a non-admin requestor access to SO students whose file's school is not among the schools
 * where the requestor is a person, by throwing UnauthorizedAccessException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task SO_StudentIBelong(IEnumerable<long> ids,  Int32 requestorId)
        {
            //Access is denied if any one of the SO_Students is not in one of the requestor's schools
            //If denied, will throw exception
            if (ids.Any())
            {
                var hasAdmin = await   AuthenticationData.CheckHasAdmin(requestorId) ;
                if (!hasAdmin)
                {
                    using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                    // Selects the requested students whose SO_File school is missing from the
                    // requestor's schools, which come from SchoolPeople joined to Users on
                    // PersonID. AnyAsync stops at the first such row, and IDs with no student row
                    // never deny.
                    if (await db.SO_Students.Where(p => ids.Contains(p.ID)
                        && !(from u in db.SchoolPeople
                             join v in db.Users
                             on u.PersonID equals v.PersonID
                             where v.UserID == requestorId
                             select u.SchoolID
                            ).Contains(p.SO_File.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the SO Student {ArrayToString(ids)}");
                }
            }
        }
    }
}
