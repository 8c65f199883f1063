/*
 * Rejects a request for archived meeting allocations when the requestor is not an admin and any
 * requested allocation's archived TD belongs to a school the requestor is not linked to.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
	public partial class DataAccessSecurity
	{
		/// <summary>
		/// Wraps the single ID in a one-element array so both overloads apply the same check.
		/// </summary>
		public static async Task CheckMeetingAllocationsArchivesAccess(int id, int requestorId) => await CheckMeetingAllocationsArchivesAccess(new int[] { id }, requestorId);
		public static async Task CheckMeetingAllocationsArchivesAccess(IEnumerable<int> ids, int requestorId)
		{
			// An empty ID list returns at once, without the admin lookup or a database query.
			if (ids.Any())
			{
				// Admins skip the per-school check entirely.
				if (!await AuthenticationData.CheckHasAdmin(requestorId))
				{
					using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
					{
						// Matches requested allocations whose archived TD school is outside the
						// requestor's SchoolPeople schools; IDs with no archive row match nothing
						// and cause no exception.
						if (await
							(from p in db.Archive_MeetingAllocations 
							join q in db.Archive_TDs on p.Archive_TDID equals q.ID
							where ids.Contains(p.ID) && !(from u in db.SchoolPeople
								join v in db.Users on u.PersonID equals v.PersonID
								where v.UserID.Equals(requestorId)
								select u.SchoolID).Contains(q.SchoolID)
							select p.ID).AnyAsync()
							)
						{
							throw new UnauthorizedAccessException($"You do not have access to the Meeting Allocations Archives {DataAccessSecurity.ArrayToString(ids)}");
						}
						
					}
				}
			}
		}	
		
	}
}
