/*
 * Throws UnauthorizedAccessException when a non-admin requestor names any SO task that belongs,
 * through its view's file, to a school where the requestor is not a person; an empty ID list
 * returns at once.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {

       
        public static async Task CheckHasAccessToSOTasks(int requestorId, IEnumerable<int> ids)
        {
            if (ids.Any())
            {
                // The admin lookup runs before the context is created, so for admins no primary
                // database connection is opened here.
                bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin)
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                    {
                        // Same rule as for subjects, with the owning school reached through the
                        // task's view and its file.
                        bool exist =
                            await db.SO_Tasks.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }) 
                                .Where(v => v.v.UserID == requestorId)
                                .Select(u => u.u.SchoolID)
                            .Contains(p.SO_View.SO_File.SchoolID)).AnyAsync();

                         // exist is true only when at least one requested task's school lies
                         // outside the requestor's schools; requested IDs with no task row cannot
                         // set it.
                         if (exist)
                         {
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the SO Task {0}", DataAccessSecurity.ArrayToString(ids)));
                         }

                    }
                }

            }

        }


    }
}
