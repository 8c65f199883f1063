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
        /// <summary>
        /// Returns normally when access is allowed, otherwise throws UnauthorizedAccessException
        /// listing every requested ID.
        /// </summary>
        public static async Task CheckHasAccessToSOSubjects(int requestorId, IEnumerable<long> ids)
        {
            // An empty list returns without the admin lookup or any query.
            if(ids.Any())
            {
                bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin)
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Looks for any requested view whose file's school is not among the
                        // requestor's schools, found through SchoolPeople and Users. A single such
                        // record denies the whole request. IDs with no matching row are never
                        // found, so they never cause a refusal.
                        bool exist =
                            await db.SO_Views.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                        .Where(v => v.v.UserID == requestorId)
                                        .Select(u => u.u.SchoolID)
                                    .Contains(p.SO_File.SchoolID)).AnyAsync();

                        if (exist)
                        {
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the SO Subject {0}", DataAccessSecurity.ArrayToString(ids)));
                        }

                    }
                }

            }
           
        }

       
        public static async Task CheckHasAccessToSOTasks(int requestorId, IEnumerable<int> ids)
        {
            if (ids.Any())
            {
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
