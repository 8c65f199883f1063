/*
 * Refuses access to calendar day edits whose calendar belongs to a school the requestor is not
 * linked to, skipping the check for empty lists and administrators.
 */
#pragma warning disable IDE0005
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;

namespace SelteRia.Business
{
    /// <summary>
    ///     Verifies that a requestor may access the requested data.
    /// </summary>
    public partial class DataAccessSecurity
    {
        public static async Task CheckCalendarDayEditAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                if (await AuthenticationData.CheckHasAdmin(requestorId) == false)
                {
                    using TDSContext db = new(TDSContext.ConnectionType.Primary, false, false);

                    // The predicate form of AnyAsync does the filter and the existence test in one
                    // query, and the trailing == false negates the membership test. Example: edit
                    // 4 in school 6, for a user linked to schools 1 and 2, makes the predicate
                    // true, so the call throws.
                    if (await db.DO_CalendarDayEdits.AnyAsync(p => ids.Contains(p.Id) && db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID.Equals(requestorId)).Select(u => u.u.SchoolID).Contains(p.Calendar.SchoolID) == false))
                    {
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the calendar day edits {0}", DataAccessSecurity.ArrayToString(ids)));
                    }
                }
            }
        }
    }
}
