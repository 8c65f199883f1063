/*
 * Checks that a requestor may access TT_Teachers rows: for non-admins, each requested teacher's
 * TT_File must belong to a school the requestor is linked to through SchoolPeople and Users, or an
 * UnauthorizedAccessException is thrown.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
	public partial class DataAccessSecurity
	{
		public static async Task CheckTTTeacherReadAccess(IEnumerable<long> ids, int requestorId)
		{
			// Empty ids or an admin requestor skip the query, so the check passes.
			if (ids.Any() && (!await AuthenticationData.CheckHasAdmin(requestorId)))
			{
				using TDSContext db = new(TDSContext.ConnectionType.Primary, false, false);
				// Looks for any requested teacher whose file's SchoolID is outside the requestor's
				// schools; one such row fails the whole batch, while IDs missing from the table
				// never fail.
				if ((await db.TT_Teachers.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users,
						u => u.PersonID,
						v => v.PersonID,
						(u, v) => new { u, v })
					.Where(pair => pair.v.UserID == requestorId)
					.Select(pair => pair.u.SchoolID)
					.Contains(p.TT_File.SchoolID)).AnyAsync()))
					throw new UnauthorizedAccessException(string.Format("You do not have access to the TT Teacher {0}", ArrayToString(ids)));
			}
		}

		public static async Task CheckTTTeacherWriteAccess(IEnumerable<long> ids, int requestorId)
		{
			if (ids.Any() && (!await AuthenticationData.CheckHasAdmin(requestorId)))
			{
				using TDSContext db = new(TDSContext.ConnectionType.Primary, false, false);
				// Write access uses the same school-membership rule as read access.
				if ((await db.TT_Teachers.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users,
						u => u.PersonID,
						v => v.PersonID,
						(u, v) => new { u, v })
					.Where(pair => pair.v.UserID == requestorId)
					.Select(pair => pair.u.SchoolID)
					.Contains(p.TT_File.SchoolID)).AnyAsync()))
					throw new UnauthorizedAccessException(string.Format("You do not have access to the TT Teacher {0}", ArrayToString(ids)));
			}
		}
	}
}
