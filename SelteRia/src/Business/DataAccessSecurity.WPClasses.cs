/*
 * For a non-admin requestor, throws UnauthorizedAccessException when any listed WP class belongs
 * to a file whose school isn't one of the requestor's schools; admins and empty id lists return
 * without querying.
 */
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
		public static async Task CheckWPClassBelongsToRegisteredUsersSchool(IEnumerable<long> ids, int requestorId)
		{
			if (ids.Any())
			{
				if (!await AuthenticationData.CheckHasAdmin(requestorId))
				{
					using (var db = new SelteRia.DBData.Primary.TDSContext(TDSContext.ConnectionType.Primary, false, false))
					{
						// The requestor's schools come from joining Users to SchoolPeople on
						// PersonID, so a user without a person link fails every class.
						if (await db.WP_Classes.AnyAsync(p => 
							ids.Contains(p.ID)
							&& !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u,v) => new { u, v }).Where(v => v.v.UserID.Equals(requestorId)).Select(u => u.u.SchoolID).Contains(p.WP_File.SchoolID)))
							throw new UnauthorizedAccessException($"You do not have access to the WP Class {ArrayToString(ids)}");
					}
				}
			}
		}
	}
}
