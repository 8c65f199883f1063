/*
 * Throws UnauthorizedAccessException when a non-admin requestor asks for WP receipts outside their
 * schools; an empty id list passes with no admin check or query.
 */
#nullable enable

using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
	public static async Task CheckWPReceiptAccessAsync(IEnumerable<long> ids, int requestorId)
	{
		var SecureAdminOverride = ids.Any() ? await AuthenticationData.CheckHasAdmin(requestorId) : false;
		if (ids.Any() && !SecureAdminOverride)
		{
			using var db = new TDSContext(TDSContext.ConnectionType.Primary);
			// A receipt fails when its file's SchoolID is not among the schools linked to the
			// requestor through SchoolPeople and Users by PersonID; ids matching no receipt raise
			// nothing.
			if (await db.WP_Receipts.Where(p => ids.Contains(p.ID) && !
													 (from u in db.SchoolPeople
													  join v in db.Users
													  on u.PersonID equals v.PersonID
													  select new { u, v }).Where(v => v.v.UserID.Equals(requestorId)).Select(h__TransparentIdentifier0 => h__TransparentIdentifier0.u.SchoolID).Contains(p.WP_File!.SchoolID)).AnyAsync())
				throw new UnauthorizedAccessException($"You do not have access to the WP Receipt {ArrayToString(ids)}");
		}
	}
}
