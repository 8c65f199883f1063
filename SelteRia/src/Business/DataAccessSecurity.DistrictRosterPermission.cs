using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static List<int> staticAdminIDs = new List<int>();

        public async static Task CheckYearLevelAccess(IEnumerable<int> ids, int requestorId)
        {
            // An empty ID list returns at once, before the admin lookup or any query.
            if (ids.Any())
            {
                // if the user is an admin, allow them to access all year levels
                if (await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    return;
                }
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
                {
                    // One query finds any requested year level whose school is not among the
                    // requestor's linked schools, so a single unlinked ID denies the whole set.
                    // IDs matching no year level return no rows and pass.
                    if (await db.YearLevels.Where(p => ids.Contains(p.ID) && !(db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID))).AnyAsync())
                    {
                        // The message lists every requested ID, not just the denied ones.
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the year level {0}", ArrayToString(ids)));
                    }
                }
            }
        }
        
        public async static Task CheckDistrictAndSchoolAccess(int? districtId, int? schoolId, int requestorId)
        {
            // When both IDs are given, the district ID wins. Both are matched against the same
            // SchoolPeople SchoolID list.
            int? searchId = !districtId.HasValue ? schoolId : districtId;

            // if the user is an admin, allow them to access all schools/districts
            if (await AuthenticationData.CheckHasAdmin(requestorId))
            {
                return;
            }

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // With neither ID given, nothing is checked and the call returns without error.
                if (searchId.HasValue && !await db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID).ContainsAsync(searchId))
                {
                    throw new UnauthorizedAccessException(string.Format("You do not have access to the {0} {1}.",
                        districtId.HasValue ? "district" : "school",
                        districtId.HasValue ? districtId : schoolId));
                }
            }
        }
        public async static Task CheckRosterAccess(int? rosterId, int requestorId)
        {
            // if the user is an admin, allow them to access the roster (they can search via a user ID)
            if (rosterId.HasValue)
            {
                if (await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    return;
                }
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Passes only when the roster exists and shares a school with the requestor,
                    // so an unknown roster ID is denied too.
                    if (!await db.SchoolPeople
                        .Join(db.Users, v => v.PersonID, u => u.PersonID, (v, u) => new { v, u })
                        .Join(db.RosterData, w => w.v.SchoolID, r => r.SchoolID, 
                        (w, r) => new { schoolPerson = w.v, roster = r, user = w.u })
                        .Where(x => x.user.UserID.Equals(requestorId) &&
                        x.roster.ID.Equals((int)rosterId) && x.schoolPerson.SchoolID.Equals(x.roster.SchoolID)).AnyAsync())
                    {
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the roster {0}", rosterId));
                    }
                }
            }
        }

        public async static Task HasSubjectAccess(IEnumerable<int> subjectIDs, int schoolPersonID, int userID, List<System.Security.Claims.Claim> claims = null)
        {
            var userResult = await (await new DataAccessUsers().GetUser(userID)).toReturn.FirstOrDefaultAsync();

            // An IsWLEUser user is denied before any subject is looked at.
            if (userResult.IsWLEUser())
            {
                throw new UnauthorizedAccessException("You do not have access to the datafiles");
            }
            // Only Science needs a subscription; other subject IDs pass unchecked.
            if (subjectIDs.Contains((int)GeneralEnums.TestSubjects.Science))
            {
                if (!(
                    await new DataAccessSchoolConfigurations().HasSubscriptionForSubject((int)GeneralEnums.TestSubjects.Science, userID, schoolPersonID, claims)
                    ))
                {
                    throw new UnauthorizedAccessException($"You do not have access to the Science test. For more information, please contact the administrator.");
                }
            }
        }

        static string ArrayToString(IEnumerable<int> arr)
        {
            var sb = new StringBuilder();

            foreach (int i in arr)
            {
                sb.Append(i).Append(", ");
            }
            if(sb.Length > 0)
            {
                // Drops the trailing ", ", so {3, 7} becomes "3, 7"; an empty list gives "".
                sb.Length -= 2;
            }

            return sb.ToString();
        }

        public async static Task CheckCommodoreAccess(int requestorId)
        {
            
            // Unlike the other checks, this one has no admin bypass.
            if (!await AuthenticationData.CheckHasCommodoreScreensAccess(requestorId))
            {
                throw new UnauthorizedAccessException(string.Format("You do not have access to commodore access, contact NORLAVEX admin assistance."));
            }
            
        }

        public async static Task CheckPermission(string permission, int requestorId)
        {
            // if the user is an admin, allow them to access all screens
            if (await AuthenticationData.CheckHasAdmin(requestorId))
            {
                return;
            }

            if (!await AuthenticationData.CheckHasPermission(requestorId, permission))
            {
                throw new UnauthorizedAccessException(string.Format("You do not have access for this action."));
            }

        }

    }
}
