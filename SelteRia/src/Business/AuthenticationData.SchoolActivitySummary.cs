/*
 * Builds a summary, one entry per user, of the client systems that a school's users have sessions
 * on and whether any of those sessions holds a file lock. It checks access first. It then reads
 * the school's sessions from the authentication store and groups them by the database of each
 * session's school. It queries each database's sessions and file locks and merges the rows into
 * the shared results list.
 */
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx.Synchronous;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using ZenvaFen;

namespace SelteRia.Business
{
	public partial class AuthenticationData : IDisposable
	{
		public static async Task<IEnumerable<ActivitySummaryEntry>> GetSummaryForSchool(int schoolId, int requestorId)
		{
			// The access check is awaited before any session data is read.
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			var results = new List<ActivitySummaryEntry>();
			using(AuthContext authContext = await AuthContext.GetContext(false)) {
				var sessions = await authContext.UserSessions.Include(a => a.School).Where(a => a.SchoolID == schoolId).ToArrayAsync();
				foreach (var schoolGrouping in sessions.GroupBy(a => a.School.Database)) {
					using (TDSContext primaryContext = new TDSContext(schoolGrouping.Key, true, true)) {
						var ids = schoolGrouping.Select(a => a.AuthenticationID);
						// GroupJoin, SelectMany and DefaultIfEmpty form a left join: a session
						// with no lock still yields one row, with Active false, and client system
						// 1 is left out.
						var entries = await primaryContext.UserSessions.Where(a => ids.Contains(a.AuthenticationToken) && a.SchoolID == schoolId && a.ClientSystemID != 1)
							.GroupJoin(primaryContext.FileLocks, a => a.AuthenticationToken, b => b.Lock_Session,
								(a, b2) => new { a, b2 }).SelectMany(joined => joined.b2.DefaultIfEmpty(), (joined, b) => new
								{
									UserID = joined.a.UserID,
									SchoolID = joined.a.SchoolID,
									ClientSystemID = joined.a.ClientSystemID,
									Active = b != null
								}).ToArrayAsync();
						foreach (var entry in entries) {
							// Results carry over across databases, so a user found in two
							// databases is merged into one entry.
							ActivitySummaryEntry primaryEntry = results.FirstOrDefault(a => a.UserID == entry.UserID);
							if (primaryEntry == null) {
								primaryEntry = new ActivitySummaryEntry
								{
									UserID = entry.UserID,
									SchoolID = entry.SchoolID,
									Systems = []
								};
								results.Add(primaryEntry);
							}
							ActivitySummarySystem system = primaryEntry.Systems.FirstOrDefault(a => a.SystemID == entry.ClientSystemID);
							if (system == null) {
								system = new ActivitySummarySystem()
								{
									SystemID = entry.ClientSystemID
								};
								primaryEntry.Systems = primaryEntry.Systems.Concat([system]);
							}
							// With OR, one locked row keeps the system active: rows false, true,
							// false give true.
							system.Active = system.Active || entry.Active;
						}
					}
				}
			}
			return results;
		}
	}
}
