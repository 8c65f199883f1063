/*
 * Three checks guard calendar activity data. Each lets the call through when the id list is empty
 * or the requestor is an administrator, and otherwise runs one existence query. The query looks
 * for a requested row whose school is not among the requestor's schools. The school is reached
 * through that entity's own navigation chain, and the requestor's schools come from joining
 * SchoolPeople to Users on PersonID. Finding such a row throws UnauthorizedAccessException, while
 * returning normally grants access, so callers must await the task for a refusal to surface.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Roll classes reach their school through CalendarActivity and then Calendar. Example: ids
        /// {5, 9} for a user linked only to school 2, where roll class 5 is in school 2 and 9 is in
        /// school 3. Row 9 matches the filter, AnyAsync returns true and the call throws.
        /// </summary>
        public static async Task ValidateUserAccessToCalendarActivityRollClasses(IEnumerable<int> ids, int requestorId)
        {
            // An empty list returns without any database call.
            if (ids.Any())
            {
                // The admin lookup runs first, so administrators never cause a context to be
                // created here.
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                // Administrators skip the school membership check.
                if (!hasAdmin)
                {
                    // The context is disposed when the block exits, including when the refusal
                    // below is thrown.
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // True when any requested roll class sits in a school the requestor is not
                        // linked to through SchoolPeople. Ids matching no row are ignored and
                        // never cause a refusal.
                        var denied = await db.DO_CalendarActivityRollClasses
                            .Where(p => ids.Contains(p.Id) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                            .Where(h => h.v.UserID == requestorId)
                            .Select(h => h.u.SchoolID)
                            .Contains(p.CalendarActivity.Calendar.SchoolID)).AnyAsync();

                        // The message lists every requested id, not only those outside the user's
                        // schools.
                        if (denied)
                            throw new UnauthorizedAccessException($"You do not have access to the calendar activity roll classes {ArrayToString(ids)}");
                    }
                }
            }
        }

        public static async Task ValidateUserAccessToCalendarActivities(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                { 
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Same rule, but the school comes from the activity's own calendar.
                        var denied = await db.DO_CalendarActivities
                            .Where(p => ids.Contains(p.Id) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                            .Where(h => h.v.UserID == requestorId)
                            .Select(h => h.u.SchoolID)
                            .Contains(p.Calendar.SchoolID)).AnyAsync();

                        if (denied)
                            throw new UnauthorizedAccessException($"You do not have access to the calendar activities {ArrayToString(ids)}");
                    }
                }
            }
        }
    

        /// <summary>
        /// Rooms reach their school through CalendarActivityDay, CalendarActivity and Calendar, so
        /// one room whose chain leads to another school refuses the whole list.
        /// </summary>
        public static async Task CheckCalendarActivityRoomAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    // The using declaration keeps the context open until the method returns.
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                    // hasClasses is true when some requested room lies outside the requestor's
                    // schools, so true means refusal.
                    var hasClasses = await db.DO_CalendarActivityRooms.Where(p => ids.Contains(p.Id) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                                                                         .Where(v => v.v.UserID == requestorId)
                                                                                         .Select(h => h.u.SchoolID)
                                                                                         .Contains(p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID))
                                                                         .AnyAsync();
                    if (hasClasses)
                        throw new UnauthorizedAccessException($"You do not have access to the calendar activity roll classes {ArrayToString(ids)}");
                }
            }
        }
    }
}
