/*
 * Guards TT Faculty records by throwing UnauthorizedAccessException when a non-admin requestor
 * asks for any faculty whose TT File school is not one of the schools linked to that requestor's
 * person. It returns normally when ids is empty, the requestor is an admin, or every matching
 * faculty passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        #region EXTERNAL LOGIC CONTROLLED ACCESS (EXTERNAL USERS CANNOT TOUCH THE DATA WITH/WITHOUT THIS LOGIC)
        /// <summary>
        /// Admins have access to all TT Faculties. Other users only have access to the TT Faculties
        /// whose TT File belongs to one of their schools.
        /// </summary>
        internal async static Task HasAccessToTTFaculties(IEnumerable<long> ids, int requestorId)
        {
            // An empty id list returns at once, with no admin lookup or database query.
            if (ids.Any())
            {
                // The admin check runs before a context is opened, so admins never hit the faculty
                // query.
                var IsAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!IsAdmin)
                {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        //Scenario: TT_Faculty is linked to a Sch_School. Check if the TT_Faculty is restricted for this user.
                        var isRestrictedSchool = db.TT_Faculties.Where(p => ids.Contains(p.ID)
                                                        && !db.SchoolPeople.Join(db.Users,
                                                                                 u => u.PersonID,
                                                                                 v => v.PersonID,
                                                                                 (u, v) => new { u, v })
                                                                                 .Where(v => v.v.UserID == requestorId)
                                                                                 .Select(u => u.u.SchoolID)
                                                                                 .Contains(p.TT_File.SchoolID))
                                                    .AnyAsync();

                        // One faculty outside the requestor's schools fails the whole batch. Ids
                        // with no matching row never count against it. For example, ids {5, 9},
                        // requestor in school 1, faculty 9 in school 2: this throws, and the
                        // message lists both ids.
                        if (await isRestrictedSchool) throw new UnauthorizedAccessException(string.Format("You do not have access to the TT Faculty {0}", ArrayToString(ids)));
                    }
                }
            }
        }
        #endregion EXTERNAL LOGIC CONTROLLED ACCESS (EXTERNAL USERS CANNOT TOUCH THE DATA WITH/WITHOUT THIS LOGIC)
    }
}
