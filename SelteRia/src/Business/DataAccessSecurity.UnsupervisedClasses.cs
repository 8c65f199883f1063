/*
 * Throws an UnauthorizedAccessException when a non-admin requestor asks for any unsupervised class
 * whose calendar's school is not among the requestor's schools; admins skip the database query.
 */
using System;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
	{
        public static async Task CheckUnsupervisedClassAccessAsync(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns at once, with no admin or database check.
            if (ids.Any())
            {
                bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin)
                {
                    using (DBData.Primary.TDSContext db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
                    {
                        // True if any requested class's school is missing from the schools linked
                        // to the requestor through Users and SchoolPeople; ids with no matching
                        // row never cause denial.
                        bool denied = await db.DO_UnsupervisedClasses
                            .Where(p => ids.Contains(p.Id) && !(from u in db.SchoolPeople
                                                                join v in db.Users on u.PersonID equals v.PersonID
                                                                where v.UserID == requestorId
                                                                select u.SchoolID).Contains(p.Calendar.SchoolID))
                            .AnyAsync();

                        if (denied)
                        {
                            // The message lists every requested id, not only the denied ones.
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the unsupervised classes {0}", ArrayToString(ids)));
                        }
                    }
                }
            }
        }
    }
}
