/*
 * Throws UnauthorizedAccessException when a non-admin requests any existing folder outside the
 * schools linked to them.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
		public static async Task VerifyAccessForFolders(IEnumerable<int> ids, int requestorId)
		{
				// An empty id list or an admin requestor returns without querying the database.
				if (ids.Any() && (await AuthenticationData.CheckHasAdmin(requestorId)) == false)
				{
						using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
						// Requestor's schools come from SchoolPeople joined to Users by PersonID;
						// ids with no matching folder row never trigger the throw.
						if (await db.Folders.Where(p => ids.Contains(p.ID) == true && //check that the folder is a valid folder that was sent
							(db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u,v) => new { u, v}).Where(h => h.v.UserID == requestorId).Select(h => h.u.SchoolID).Contains(p.SchoolID)) == false).AnyAsync())
						{
								throw new UnauthorizedAccessException($"You do not have access to the folder {ArrayToString(ids)}");
						}
				}
		}
}
