namespace SelteRia.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Storage;

    using SelteRia.DBData.Primary;
    using SelteRia.DBData.Primary.Model;

    using ZenvaFen;

    /// <summary>
    /// Class for checking permission to access items in the database
    /// </summary>
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Checks if the user id is allowed to access teacher archive detail information
        /// </summary>
        /// <param name="ids"> array of requested teacher archive ids </param>
        /// <param name="requestorId"> the user id requesting the teacher archive detail </param>
        /// <returns> throws unauthorized access exception if not authorized </returns>
        public static async Task CheckCanAccessTeacherArchiveDetail(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list or an administrator passes without querying archives.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Returns requested archives whose school is not among the requestor's linked
                    // schools. Ids with no archive row, or whose archive lacks a matching
                    // Archive_TD, match nothing and so never cause refusal.
                    var query = from p in db.Archive_Teachers
                                join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                                where ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID.Equals(requestorId)).Select(u => u.u.SchoolID).Contains(q.SchoolID)
                                select p.ID;
                    // One unlinked record refuses the whole request.
                    if (await query.AnyAsync())
                    {
                        // Lists every requested id, not only the refused ones.
                        throw new UnauthorizedAccessException($"You do not have access to the Teacher Archives {ArrayToString(ids)}");
                    }
                }
            }
        }
    }
}
