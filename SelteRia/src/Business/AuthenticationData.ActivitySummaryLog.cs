/*
 * Builds, for an admin or support requestor, a summary of each user's sessions per school and
 * client system, marking a system active when any of its sessions holds a file lock. All sessions
 * and their schools are read from the authentication context and grouped by the school's database.
 * A context is opened on each database to find the matching sessions other than client system 1.
 * Each session is left-joined to file locks, and the resulting rows are merged into one entry per
 * user and school.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using System.Data;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {
        /// <summary>
        /// Summarizes the active sessions of each user per school and client system
        /// </summary>
        /// <param name="requestorId">The ID of the user requesting the summary, used for verifying permissions for this data</param>
        /// <returns>An aggregation of the sessions per user, school and client system</returns>
        public static async Task<IEnumerable<ActivitySummaryEntry>> GetActivitySummaryLog(int
            requestorId)
        {
            List<ActivitySummaryEntry> returnValue = new List<ActivitySummaryEntry>();

            // When the check fails, no context is opened and the empty list is returned.
            if (await Business.AuthenticationData.CheckHasAdminOrSupport(requestorId))
            {
                // Disposed in the finally block, so it is released even if a per-database query
                // throws.
                AuthContext adminCtx = await AuthContext.GetContext(false);

                try
                {
                    UserSession[] authUsers = await adminCtx.UserSessions.Include(a => a.School).ToArrayAsync();

                    // Grouping by School.Database lets one TDSContext, keyed by that database
                    // name, serve every session stored there.
                    foreach (IGrouping<string, UserSession> userGroup in authUsers.GroupBy(a => a.School.Database))
                    {
                        using(var tdsCtx = new TDSContext(userGroup.Key, true, true))
                        {
                            var ids = userGroup.Select(a => a.AuthenticationID);

                            var authKeys = tdsCtx.UserSessions.Where(a => ids.Contains(a.AuthenticationToken) && a.ClientSystemID != 1);

                            // GroupJoin followed by SelectMany over DefaultIfEmpty forms a left
                            // join. A session with no locks yields one row with Active false, and
                            // a session with two locks yields two rows with Active true.
                            var temp = (await authKeys.GroupJoin(tdsCtx.FileLocks, a => a.AuthenticationToken, b => b.Lock_Session,
                            (a, b2) => new
                            {
                                a,
                                b2
                            }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new
                            {
                                UserID = a.a.UserID,
                                SchoolID = a.a.SchoolID,
                                ClientSystemID = a.a.ClientSystemID,
                                Active = b != null
                            }).ToArrayAsync());

                            foreach (var entry in temp)
                            {
                                // Matching is by SchoolID and UserID across all database groups,
                                // with a linear search for each row.
                                ActivitySummaryEntry? systemEntry = returnValue.FirstOrDefault(a => a.SchoolID == entry.SchoolID && a.UserID == entry.UserID);

                                if (systemEntry == null)
                                {
                                    systemEntry = new ActivitySummaryEntry()
                                    {
                                        UserID = entry.UserID,
                                        SchoolID = entry.SchoolID,
                                        Systems = System.Array.Empty<ActivitySummarySystem>()
                                    };

                                    returnValue.Add(systemEntry);
                                }

                                ActivitySummarySystem? systemDetails = systemEntry.Systems.FirstOrDefault(a => a.SystemID == entry.ClientSystemID);

                                if (systemDetails == null)
                                {
                                    systemDetails = new ActivitySummarySystem();
                                    systemDetails.SystemID = entry.ClientSystemID;

                                    // The new object is appended by reference, so later rows for
                                    // the same system find it and update it.
                                    systemEntry.Systems = systemEntry.Systems.Concat(new ActivitySummarySystem[] { systemDetails });
                                }

                                // OR-ing keeps a system active once any row was: rows false, true,
                                // false give true.
                                systemDetails.Active = systemDetails.Active || entry.Active;
                            }
                        }
                    }
                }
                finally
                {
                    adminCtx.Dispose();
                }
            }

            return returnValue;
        }
    }
}
