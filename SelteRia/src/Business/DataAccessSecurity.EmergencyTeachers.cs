/*
 * Guards access to emergency-teacher and school-person records by id. For a requestor who is not
 * an admin, each check looks for any requested record whose SchoolID is outside the schools the
 * requestor is linked to, and throws UnauthorizedAccessException if one exists. An empty id list
 * or an admin requestor skips the check entirely.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using System.Data;

namespace SelteRia.Business
{
    #region DataAccessSecurity
    public partial class DataAccessSecurity
    {
        public static async Task CheckEmergencyTeacherAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                    using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // The subquery yields the SchoolIDs of the requestor's person, found by
                        // joining SchoolPeople to Users on PersonID.
                        var q = db.DO_EmergencyTeachers.Where(p => ids.Contains(p.Id) && !db.SchoolPeople.Join(
                            db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(w => w.v.UserID.Equals(requestorId))
                            .Select(x => x.u.SchoolID).Contains(p.SchoolID));
                        // One violation rejects the whole batch, and the message lists every
                        // requested id, not only the denied ones.
                        if (await q.AnyAsync())
                            throw new UnauthorizedAccessException($"You do not have access to the emergency teachers {ArrayToString(ids)}");
                    }
        }

        public static async Task CheckSchoolTeachersHaveAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                    using (TDSContext db = new())
                    {
                        // A person with several school rows fails if any of those rows is outside
                        // the requestor's schools.
                        var q = db.SchoolPeople.Where(p => ids.Contains(p.PersonID) && !db.SchoolPeople.Join(
                            db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(w => w.v.UserID.Equals(requestorId))
                            .Select(x => x.u.SchoolID).Contains(p.SchoolID));

                        if (await q.AnyAsync())
                            throw new UnauthorizedAccessException($"You do not have access to the school people {ArrayToString(ids)}");
                    }
        }
    }
    #endregion
}
