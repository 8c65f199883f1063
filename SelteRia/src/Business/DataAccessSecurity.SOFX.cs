/*
 * Throws UnauthorizedAccessException when a requestor without admin rights asks for any SOFX
 * record outside the schools their person is linked to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business;
public partial class DataAccessSecurity {
	public static async Task AssertAccessToSofs(IEnumerable<int> ids, int requestorId) {
		// An empty id list returns before the admin lookup and the database query.
		if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId)) {
			using var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary);
			// Ids that match no SOFX row never cause the throw.
			if (await db.SOFXes.AnyAsync(p => ids.Contains(p.ID) && !(db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
				.Where(t => t.v.UserID == requestorId)
				.Select(t => t.u.SchoolID).Contains(p.SchoolID))))
				throw new UnauthorizedAccessException($"You do not have access to the sofx {ArrayToString(ids)}");
		}
	}
}
