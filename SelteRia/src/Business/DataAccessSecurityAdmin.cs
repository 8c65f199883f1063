/*
 * Throws when a non-admin user asks for room availability reasons or room extensions belonging to
 * schools they are not linked to. Each method returns early on an empty id list and skips the
 * query for admins. Otherwise it opens a primary-database context and runs one existence query. A
 * user's schools come from joining SchoolPeople to Users on PersonID. Ids that match no record
 * never trigger the exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task EnsureAccessToDoRoomAvailabilityReasons(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns at once, before the admin lookup or any database work.
            if (ids.Any())
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                        if (await db.DO_RoomAvailabilityReasons.Where(p => ids.Contains(p.Id) && !(from u in db.SchoolPeople join v in db.Users on u.PersonID equals v.PersonID where v.UserID == requestorId select u.SchoolID).Contains(p.Calendar.SchoolID)).AnyAsync())
                            throw new UnauthorizedAccessException(String.Format("You do not have access to the room availability reasons {0}", ArrayToString(ids)));
        }
    

        /// <summary>
        /// Throws an exception if the requestor does not have access to the room extension
        /// Does nothing if the requestor has access
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task ValidateRoomExtensionAccess(IEnumerable<int> ids, int requestorId)
        {
        	if (ids.Any())
        	{
        		var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
        		if (!hasAdmin)
        		{
        			using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
        			{
        				// This query checks whether any requested extension's calendar school lies
        				// outside the requestor's schools. A user with no SchoolPeople rows
        				// therefore fails for every existing id.
        				if (await db.DO_RoomExtensions
        					.Where(p => Enumerable.Contains(ids, p.Id) &&
        							!db.SchoolPeople
        								.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
        								.Where(pair => pair.v.UserID == requestorId)
        								.Select(pair => pair.u.SchoolID)
        								.Contains(p.Calendar.SchoolID))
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
