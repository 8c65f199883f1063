/*
 * Checks that a requestor may access a set of archived timetable edit IDs. An empty set or an
 * admin requestor passes without further checks; otherwise a database query decides, and denial
 * throws UnauthorizedAccessException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
	public partial class DataAccessSecurity
	{
		public static async Task CheckUserHasAccessToArchiveTimetableEdits(int requestorId, IEnumerable<int> ids)
		{
			if (!ids.Any())
			{
				return;
			}

			bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

			if (!isAdmin)
			{
				using TDSContext db = new(TDSContext.ConnectionType.Primary, false, false);
				// Denies access if any requested edit's archive record has a SchoolID missing from
				// the schools of people linked to the requestor's user row.
				if (await db.Archive_TimetableEdits.Join(db.Archive_TDs,
				p => p.Archive_TDID,
				q => q.ID,
				(p, q) => new
				{
					p,
					q
				}).Where(h => ids.Contains(h.p.ID) && !db.SchoolPeople.Join(db.Users,
				u => u.PersonID,
				v => v.PersonID,
				(u, v) => new
				{
					u,
					v
				}).Where(x => x.v.UserID.Equals(requestorId)).Select(x => x.u.SchoolID).Contains(h.q.SchoolID)).Select(h => h.p.ID).AnyAsync())
				{
					// The message lists every requested ID, not only the ones that failed.
					throw new UnauthorizedAccessException(string.Format("You do not have access to the Timetable Edits Archives {0}", ArrayToString(ids)));
				}
			}
		}
	}
}
