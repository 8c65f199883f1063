/*
 * Checks TT year level access: an admin requestor always passes, while any other requestor passes
 * only when every requested year level's TT_File belongs to a school linked to them through
 * SchoolPeople and Users; otherwise an UnauthorizedAccessException is thrown.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;


namespace SelteRia.Business
{
	public partial class DataAccessSecurity
    {
		/// <summary>
		/// CheckAccess for TT Year Levels: the requestor must be linked to the school of each requested year level.
		/// </summary>
		/// 
		/// <param name="ids">List of IDs of the TT Year Levels to check</param>
		/// <param name="requestorId">The user requesting access</param>
		/// <exception cref="UnauthorizedAccessException"></exception>
		public static async Task CheckAccess_TT_YearLevel(IEnumerable<long> ids, int requestorId)
		{
			// An empty id list returns at once, with no admin lookup or database query.
			if (ids.Any())
			{
				//CheckAccess only applies to non-admin users
				bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

				if (!isAdmin)
				{
					using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

					// Finds any requested row whose school is outside the requestor's schools; in
					// the join, u is the SchoolPeople row and v the Users row. Example: with ids
					// {5, 7} and the requestor linked only to school 1, row 7 in school 2 makes
					// the whole call throw.
					if (await db.TT_YearLevels.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, s => s.PersonID, (u, v) => new { u, v })
														 .Where(v => v.v.UserID.Equals(requestorId))
														 .Select(v => v.u.SchoolID)
														 .Contains(p.TT_File.SchoolID)).AnyAsync())
						throw new UnauthorizedAccessException($"You do not have access to the TT Year Level {DataAccessSecurity.ArrayToString(ids)}");
				}
			}
		}
    }
}
