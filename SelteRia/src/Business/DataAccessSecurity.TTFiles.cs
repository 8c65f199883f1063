/*
 * Throws UnauthorizedAccessException unless the requestor is an admin or every requested TT file
 * or school person lies in a school the requestor's user is linked to. Each check returns at once
 * on an empty id list, then asks AuthenticationData about admin status, and only for non-admins
 * opens a primary-connection context. The requestor's schools come from joining SchoolPeople to
 * Users on PersonID and keeping rows with the requestor's UserID.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// checks the tt files are visible to this requestor
        /// </summary>
        /// <exception cref="UnauthorizedAccessException"></exception>
        public static async Task CheckTtFile(IEnumerable<int> ids, int requestorId)
        {
            //allow the "Admin", can see anything
            if (ids.Any())
            {
                // Checked only after ids is known non-empty, so an empty list never reaches the
                // database.
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // Looks for any requested file whose SchoolID is outside the requestor's
                        // schools; ids missing from TT_Files match no row and pass. Example: ids
                        // {5, 9}, requestor linked to school 1, file 9 in school 2, so this
                        // throws.
                        if (await db.TT_Files.AnyAsync(p => ids.Contains(p.ID)
                                                            && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                                            .Where(h => h.v.UserID.Equals(requestorId))
                                                            .Select(h => h.u.SchoolID).Contains(p.SchoolID)))
                        {
                            // The message lists every requested id, not only the failing ones.
                            throw new UnauthorizedAccessException($"You do not have access to the TT file {ArrayToString(ids)}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// checks the person ids is visible to this user
        /// </summary>
        /// <exception cref="UnauthorizedAccessException"></exception>
        public static async Task CheckSchoolPerson(IEnumerable<Int64> ids, int requestorId)
        {
            // allow the "Admin", can see anything
            if (ids.Any())
            {
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    // Each SchoolPeople row is tested on its own, so a person with any row in an
                    // outside school fails.
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        //find is there a person which is not in the current requestor school
                        if (await db.SchoolPeople.AnyAsync(p => ids.Contains(p.PersonID)
                                                                && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                                                .Where(h => h.v.UserID.Equals(requestorId))
                                                                .Select(h => h.u.SchoolID).Contains(p.SchoolID)))
                        {
                            throw new UnauthorizedAccessException($"You do not have access to the person {ArrayToString(ids)}");
                        }
                    }
                }
            }
        }
    }
}
