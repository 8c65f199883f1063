using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Configuration;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using static SelteRia.DBData.Primary.TDSContext;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {

        /// <summary>
        /// The same as the CheckListForTDFX method but for a single tdfx and not a list
        /// </summary>
        /// <param name="tdfxName"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task CheckTDFX(string tdfxName, int requestorId)
        {
            // Unlike the list checks, this one has no admin bypass, so an administrator also needs
            // a school link to a training unit with this name.
            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, false))
            {
                // A unit passes only if its name matches and its school is one the requestor is
                // linked to through SchoolPeople and Users. If several units share the name, any
                // one in a linked school is enough.
                TDFX? existanceCheck = db.TDFXes
                    .Where(tdfx => tdfx.Name == tdfxName && db.SchoolPeople
                    .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                    .Where(v => v.v.UserID == requestorId)
                    .Select(v => v.u.SchoolID)
                    .Contains(tdfx.SchoolID))
                    .Select(tdfx => new TDFX()
                    {
                        ID = tdfx.ID,
                        Name = tdfx.Name,
                        Code = tdfx.Code,
                        Active = tdfx.Active,
                        SchoolID = tdfx.SchoolID,
                        Description = tdfx.Description
                    })
                    .FirstOrDefault();

                // Null means no unit by this name exists in the requestor's schools. A SchoolID of
                // 0 is rejected as well.
                if (existanceCheck == null || existanceCheck.Equals(null) || existanceCheck.SchoolID == 0) // No database record found for the tdfx name passed
                    throw new UnauthorizedAccessException(string.Format("You do not have access to the tdfx {0}", tdfxName));
            }
        }

        /// <summary>
        /// This function throws an error if:
        /// The list passed in is not empty, the requestor is not an admin and
        /// an id from the ids list is not among the schools the requestor can access
        /// </summary>
        /// <param name="ids"> the list of ids to check</param>
        /// <param name="requestorId"> ID of the requestor</param>
        /// <returns> </returns>
        public static async Task CheckListForOrgID(IEnumerable<long> ids, int requestorId)
        {
            // if the list is not empty and the user does not have the admin role check access
            if (ids.Any())
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                    using (TDSContext db = new TDSContext(ConnectionType.Primary, false, false))
                    
                    {
                        //perform check to see if any of the ids in the list do not exist in the list of schools that they have access to

                        List<long> schoolsAccessedBylistOfOrgIds = new List<long>();


                        // Every pass adds the same school IDs of the requestor, so the list may
                        // hold duplicates. The Contains check below gives the same result with or
                        // without them.
                        foreach (var item in ids)
                        {
                            schoolsAccessedBylistOfOrgIds.AddRange
                            (
                               db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(pair => (long)pair.u.SchoolID).ToList()
                            );
                        }




                        // Every school whose ID is among the given IDs is checked.
                        // For example, with IDs {5, 9} and the user linked only to school 5,
                        // school 9 throws, whether or not it has any units.
                        if (await db.Schools.Where(p => ids.Contains(p.ID))
                                .Where(p =>
                                    !schoolsAccessedBylistOfOrgIds.Contains(p.ID))
                                .AnyAsync()
                                )
                            throw new UnauthorizedAccessException($"You do not have access to the tdfx {ArrayToString(ids)}");

                    }
        }
    }
}
