#region references
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
#endregion



namespace SelteRia.Business
{
	public partial class DataAccessSecurity
	{

		/// <summary>
		/// Throws an exception if the requestor does not have access to the room extension
		/// Does nothing if the requestor has access
		/// </summary>
		/// <param name="ids"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		public static async Task ValidateRoomExtensionAccessBySchedGroup(IEnumerable<int> ids, int requestorId)
		{
			if (ids.Any())
			{
				var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
				if (!hasAdmin)
				{
					using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
					{
						// Same check, but the owning school comes from the scheduling group's
						// calendar instead of the extension's own calendar.
						if (await db.DO_RoomExtensions
							.Where(p => Enumerable.Contains(ids, p.Id) &&
									!db.SchoolPeople
										.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
										.Where(pair => pair.v.UserID == requestorId)
										.Select(pair => pair.u.SchoolID)
										.Contains(p.SchedGroup.Calendar.SchoolID))
							.AnyAsync())
						{
							throw new UnauthorizedAccessException($"You do not have access to the room extensions {ArrayToString(ids)}");
						}
					}
				}
			}
		}
    }
}
