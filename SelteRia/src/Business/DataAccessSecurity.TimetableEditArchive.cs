/*
 * Checks that a requestor may see a set of archived timetable edits and throws
 * UnauthorizedAccessException if not. An empty id set or an admin requestor passes without a
 * database query. Otherwise one query links each edit to its archived TD's school and looks for
 * any school the requestor is not linked to through SchoolPeople and Users.
 */
using System;
using System.Collections.Generic;
using SelteRia.Data;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Linq;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task VerifyAccessToMultipleTimetableEditArchives(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (hasAdmin == false)
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // True as soon as one requested edit belongs to an outside school; ids
                        // with no matching edit produce no row, so they never cause a throw.
                        if (
                            await
                            (
                        from p in db.Archive_TimetableEdits
                        join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                        where
                            ids.Contains(p.ID) && !
                            (
                                from u in db.SchoolPeople
                                join v in db.Users on u.PersonID equals v.PersonID
                                where v.UserID == requestorId
                                select u.SchoolID
                            ).Contains(q.SchoolID)
                        select p.ID
                            ).AnyAsync()
                        )
                            throw new UnauthorizedAccessException($"You do not have access to the Timetable Edits Archives {ArrayToString(ids)}");
                    }
                }
            }
        }
    }
}
