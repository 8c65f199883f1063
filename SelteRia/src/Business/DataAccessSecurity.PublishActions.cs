/*
 * Throws UnauthorizedAccessException when a non-admin requestor asks for any publish action whose
 * task belongs to a school the requestor is not linked to through SchoolPeople and Users.
 */
using Microsoft.EntityFrameworkCore;
using System.Data.SqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        #region Table Access
        #region Publish Actions
/// <summary>
/// Wraps the single id in a one-element array so both overloads share one check.
/// </summary>
public static async Task RequestorCanAccessPublishActions_Throw(int id, int requestorId) => await RequestorCanAccessPublishActions_Throw(new int[] { id }, requestorId);
public static async Task RequestorCanAccessPublishActions_Throw(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns without opening a database context.
            if (ids.Any())
            {

                // Admins skip the school check entirely.
                if (!(await AuthenticationData.CheckHasAdmin(requestorId)))
                {
                    using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
                    {
                        // True if any requested id belongs to a task whose SchoolID is outside the
                        // requestor's schools; ids with no matching row are ignored.
                        var unauthorized = await db.Tasks_PublishActions
                            .Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.Task.SchoolID))
                            .AnyAsync();

                        if (unauthorized)
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the publish actions {0}", ArrayToString(ids)));
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
