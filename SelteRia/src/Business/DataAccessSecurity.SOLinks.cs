/*
 * Checks that a requestor may access SO links by ID. An empty ID set or an admin requestor passes.
 * Otherwise it throws UnauthorizedAccessException if any listed link's file belongs to a school
 * the requestor is not tied to through SchoolPeople and Users.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
	public partial class DataAccessSecurity
	{
		public static async Task CheckSOLinksAccess(IEnumerable<long> ids, int requestorId)
		{
			if (ids.Any())
			{
				var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

				if (!isAdmin)
				{
					using var db = new TDSContext(TDSContext.ConnectionType.Primary);

					// IDs with no matching link row are ignored, so only existing links outside
					// the requestor's schools trigger the exception.
					if (await db.SO_SOLinks.AnyAsync(p => ids.Contains(p.ID) && !(from u in db.SchoolPeople
																				  join v in db.Users
																				  on u.PersonID equals v.PersonID
																				  select new
																				  {
																					  u,
																					  v
																				  }).Where(v => v.v.UserID.Equals(requestorId)).Select(u => u.u.SchoolID).Contains(p.File.SchoolID)))
					{
						throw new UnauthorizedAccessException(string.Format("You do not have access to the SO Link {0}", ArrayToString(ids)));
					}
				}
			}
		}
	}
}
