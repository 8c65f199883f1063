/*
 * Rejects a non-admin requestor unless every listed ST year level belongs, through its ST file, to
 * a school linked to the requestor's person record; otherwise it throws
 * UnauthorizedAccessException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;
using System.Threading.Tasks;
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using AutoMapper;
using Newtonsoft.Json;
using Microsoft.VisualBasic;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task AssertProjectIDAccessByYearLevelID(IEnumerable<long> ids, int requestorId)
        {
            // An empty id list returns at once, with no admin check and no database access.
            if (ids.Any())
            {
                // Admins pass with no per-school query.
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Fails if any requested year level's ST_File.SchoolID is outside the
                        // requestor's schools; ids with no matching row cannot match and pass.
                        if (await db.ST_YearLevels.Where(p => ids.Contains(p.ID) && !(from u in db.SchoolPeople
                                                                                       join v in db.Users on u.PersonID equals v.PersonID
                                                                                       where v.UserID.Equals(requestorId)
                                                                                       select u.SchoolID).Contains(p.ST_File.SchoolID)).AnyAsync())
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the ST Year Level {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    }
}
