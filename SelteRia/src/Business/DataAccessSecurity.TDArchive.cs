/*
 * Checks whether a requestor may act on the given TD archive records, and throws
 * UnauthorizedAccessException if not. Empty input, or a requestor for whom CheckHasAdmin returns
 * true, passes without querying archives; otherwise one query looks for any requested archive
 * outside the requestor's schools.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using System.Runtime.ConstrainedExecution;
using AutoMapper;
using System.Transactions;
using HtmlAgilityPack;
using System.Data;
using System.Linq.Expressions;

namespace SelteRia.Business
{
    /// <summary>
    /// Provides security checks for TD data.
    /// </summary>
    public partial class DataAccessSecurity
    {
        #region TD Archive Security
        /// <summary>
        /// Throws an exception if a given user is not able to access one or more TD archives.
        /// </summary>
        public static async Task CheckTDArchivesAccessAsync(int id, int requestorId) => await CheckTDArchivesAccessAsync(new int[] { id }, requestorId);
        public static async Task CheckTDArchivesAccessAsync(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns at once and skips even the admin lookup.
            if (ids.Any())
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Schools come from SchoolPeople rows joined to the requestor's user
                        // record by PersonID; ids with no archive row yield nothing, so they never
                        // cause denial. Example: ids {5,7}, schools {1}, archive 7 in school 2
                        // gives true.
                        var noAccess = await db.Archive_TDs.Where(p => ids.Contains(p.ID) && !(from u in db.SchoolPeople
                                                                                               join v in db.Users
                                                                                               on u.PersonID equals v.PersonID
                                                                                               where v.UserID.Equals(requestorId)
                                                                                               select u.SchoolID).Contains(p.SchoolID)).Select(p => p.ID).AnyAsync();

                        // The message lists every requested id, not only the denied ones.
                        if (noAccess)
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the TD Archives {0}", DataAccessSecurity.ArrayToString(ids)));
                    }
                }
            }
        }
        #endregion
    }
}
