/*
 * Checks that a requestor may use a set of email addresses and throws when any of them lies
 * outside the requestor's schools. Admins skip the check. Otherwise one query combines
 * school-owned addresses with person-owned addresses, which are mapped to that person's schools.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using static Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Returning normally means access is granted. The thrown exception lists every requested
        /// id, not only the denied ones. The requestor's schools come from joining SchoolPeople to
        /// Users on PersonID.
        /// </summary>
        public static async Task CheckEmailAddressAccessAsync(int[] ids, int requestorId)
        {
            // An empty array returns without touching the database. Ids with no address row, or
            // persons with no SchoolPeople row, match neither branch and pass. A person in schools
            // 1 and 2, seen by a requestor only in 1, is denied.
            if (ids.Any())
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                        if (await (from p in db.SchoolEmailAddresses
                                   where ids.Contains(p.EmailAddressID)
                                   && !(from u in db.SchoolPeople
                                        join v in db.Users on u.PersonID equals v.PersonID
                                        where v.UserID.Equals(requestorId)
                                        select u.SchoolID)
                                         .Contains(p.SchoolID)
                                   select p.EmailAddressID)
                                        .Union(from p in db.PersonEmailAddresses
                                               join q in db.SchoolPeople on p.PersonID equals q.PersonID
                                               where ids.Contains(p.EmailAddressID)
                                               && !(from u in db.SchoolPeople
                                                    join v in db.Users on u.PersonID equals v.PersonID
                                                    where v.UserID.Equals(requestorId)
                                                    select u.SchoolID)
                                                     .Contains(q.SchoolID)
                                               select p.EmailAddressID)
                                       .AnyAsync())
                            throw new UnauthorizedAccessException(String.Format("You do not have access to the email addresses {0}", ArrayToString(ids)));
        }
    }
}
