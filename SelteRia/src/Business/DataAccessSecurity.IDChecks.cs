/*
 * Static authorization checks that gate data access for a requesting user, most of them returning
 * quietly on success and throwing UnauthorizedAccessException, IOException or a MessageException
 * carrying HTTP 401 Unauthorized on failure. Most checks first ask AuthenticationData whether the
 * requestor is an admin and skip every further query when it is. Otherwise they load the
 * requestor's school or district IDs, often by joining a person link table to Users on PersonID,
 * and compare them with the requested IDs. Several methods come as async and blocking pairs over
 * the same data, and the blocking ones that check admin wait on the async call through Result.
 * ApplyViewFilters narrows an IQueryable instead of throwing, and
 * CleanUpPersonSchoolDistrictsAsync removes people's school, district, role and customer links
 * with raw SQL.
 */
using System.Data;
using System.Linq.Expressions;
using System.Net;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Ensures the requestor has access to the schools
        /// </summary>
        /// <exception cref="UnauthorizedAccessException"></exception>
        public static async Task SchoolIDCheckAsync(IEnumerable<int> ids, int requestorId)
        {
            // An empty ids sequence passes without any query or admin lookup. ids is enumerated
            // several times (here, in the membership test and in the message), so a lazily built
            // sequence is evaluated each time.
            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                    using (var db = new TDSContext(ignoreGlobalFilters: true))
                    {
                        // Collects every school linked to the requestor's person through
                        // SchoolPeople. Global query filters are disabled on this context, so
                        // links they would hide still count.
                        var requestorSchoolIDs = await
                            (from u in db.SchoolPeople
                            join v in db.Users on u.PersonID equals v.PersonID
                            where v.UserID == requestorId
                            select u.SchoolID)
                            .ToListAsync();
                        // Every requested ID must be in the requestor's list. Example: ids [3,7]
                        // with schools [3] leaves 7 missing, and the message names the whole
                        // request "[3,7]", not just the missing ID.
                        if (ids.Any(id => !requestorSchoolIDs.Contains(id)))
                            throw new UnauthorizedAccessException($"You do not have access to the schools {ArrayToString(ids)}");
                    }
            }
        }

        public static void SchoolIDCheck(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                // Blocks on the async admin check through Result before any query runs.
                if (!AuthenticationData.CheckHasAdmin(requestorId).Result)
                    using (var db = new TDSContext(ignoreGlobalFilters: true))
                    {
                        // Same lookup as the async version, written in method syntax and run
                        // synchronously.
                        var requestorSchoolIDs = db.SchoolPeople
                            .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                            .Where(h => h.v.UserID == requestorId)
                            .Select(h => h.u.SchoolID)
                            .ToList();
                        if (ids.Any(id => !requestorSchoolIDs.Contains(id)))
                            throw new UnauthorizedAccessException($"You do not have access to the schools {ArrayToString(ids)}");
                    }
            }
        }

        public static async Task CampusIDCheckAsync(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                // Non-admins get a single query: any requested campus whose SchoolID lies outside
                // the requestor's schools causes the throw. IDs with no Campuses row match
                // nothing, so they pass without error.
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                    using (var db = new TDSContext(ignoreGlobalFilters: true))
                        if (await db.Campuses
                            .Where(p => ids.Contains(p.ID) && 
                                        !db.SchoolPeople
                                        .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                        .Where(h => h.v.UserID == requestorId)
                                        .Select(h => h.u.SchoolID)
                                        .Contains(p.SchoolID)
                                ).AnyAsync())
                            throw new UnauthorizedAccessException($"You do not have access to the campus {ArrayToString(ids)}");
            }
        }
        public static async Task<bool> CheckSecurityUserIDCheckAsync(int? requestorId, int? securityUserID)
        {
            // A null requestor fails even when securityUserID is also null, because this test runs
            // first. Example: (5,5) returns true with no admin lookup, while (5,9) returns true
            // only for an admin.
            if (requestorId == null) return false;
            if (requestorId == securityUserID) return true;
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId.Value);
            if (hasAdmin) return true;

            return false;
        }

        public static async Task DemographicMustBeAtLease1Async(int demographicID)
        {
            // Any count above zero passes; no matching row raises a 401 rather than a not-found
            // error.
            if (await new TDSQueryContext().Demographics.Where(x => x.DemographicID == demographicID).CountAsync() == 0)
                throw new MessageException(HttpStatusCode.Unauthorized, $"You do not have access to the demographic {demographicID}");
        }

        /// <summary>
        /// Counts the caller's query once to reject an empty result with 401, then returns the same
        /// unexecuted query, so it runs again when the caller enumerates it.
        /// </summary>
        public static async Task<IQueryable<SelteRia.DBData.PrimaryView.Model.DemographicView>> DemographicMustBeAtLease1Async(IQueryable<SelteRia.DBData.PrimaryView.Model.DemographicView> Demographics)
        {
            if (await Demographics.CountAsync() == 0)
                throw new MessageException(HttpStatusCode.Unauthorized, $"You do not have access to the demographic");
            return Demographics;
        }

        public static async Task DemographicUserIDCheck(int requestorId, int SecurityUserID)
        {
            // The owner passes with no lookup; anyone else passes only as an admin, otherwise the
            // 401 MessageException is raised.
            if (SecurityUserID != requestorId)
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if(!hasAdmin)
                    MessageException.ThrowException(HttpStatusCode.Unauthorized, $"You are not the owner of the demographic.");
            }
        }

        public static void CheckForAdmin(int requestorId)
        {
            // Blocks on the admin check; no data is read, so the role alone decides.
            bool hasAdmin = AuthenticationData.CheckHasAdmin(requestorId).Result;
            if (!hasAdmin)
                MessageException.ThrowException(HttpStatusCode.Unauthorized, $"You do not have access to this operation.");
        }

        public async static Task SearchViewUserIDCheckAsync(int requestorId, string controller)
        {
            // Unlike the school lookups, this context keeps global filters on, so rows they hide
            // count as absent.
            using var db = new TDSContext();

            // A controller with no SearchViews row returns without error; only an existing view
            // owned by someone else is rejected. The else branch is reached only if the row
            // disappears between this query and the next.
            if (db.SearchViews.Where(x => x.SearchController == controller).Any())
            {
                SearchView? searchView = await db.SearchViews
                        .Where(x => x.SearchController == controller)
                        .FirstOrDefaultAsync();

                if (searchView != null)
                {
                    // Only the first matching view's UserID is compared; FirstOrDefaultAsync has
                    // no ordering, so with several views for one controller the database decides
                    // which one.
                    if (searchView.UserID != requestorId)
                        throw new UnauthorizedAccessException($"{controller} does not have {requestorId} access for Edit");
                }
                else
                    throw new ArgumentException($"{controller} does not exist for SearchViews");
            }
        }

        public async static Task<List<int>> GetSchoolIDListAsync(int requestorId)
        {
            // Admins get an empty list, the same value a user with no school links gets, so the
            // result alone cannot tell the two apart. This uses the instance CheckHasAdminAsync
            // rather than the static CheckHasAdmin.
            if (!(await new AuthenticationData().CheckHasAdminAsync(requestorId)))
            {
                using var db = new TDSContext(ignoreGlobalFilters: true);

                // No Distinct or GroupBy is applied, so a person with several SchoolPeople rows
                // for one school yields that ID more than once.
                return await db.SchoolPeople
                    .Join(
                        db.Users, 
                        u => u.PersonID, 
                        v => v.PersonID, 
                        (u,v) => new {u,v}
                    )
                    .Where(h => h.v.UserID == requestorId)
                    .Select(h => h.u.SchoolID)
                    .ToListAsync();
            }
            else
                return new List<int>();
        }

        public static List<int> GetSchoolIDList(int requestorId)
        {
            // Synchronous twin of GetSchoolIDListAsync, with the same empty list for admins.
            if (!AuthenticationData.CheckHasAdmin(requestorId).Result)
            {
                using var db = new TDSContext(ignoreGlobalFilters: true);

                return db.SchoolPeople
                    .Join(
                        db.Users, 
                        u => u.PersonID, 
                        v => v.PersonID, 
                        (u,v) => new {u,v}
                    )
                    .Where(h => h.v.UserID == requestorId)
                    .Select(h => h.u.SchoolID)
                    .ToList();
            }
            else
                return new List<int>();
        }

        public static async Task UserIDViewPersonIDRequestorIDCheckAsync(int userID, int securityUserID,
            TDSContext db, List<int>? foundSchoolIDs = null)
        {
            // With no list passed, the empty default makes the school filter match nothing, so the
            // query yields 0 and the method throws; callers must pass the school IDs they already
            // hold.
            foundSchoolIDs ??= new List<int>();

            // An unknown user fails with IOException, not with an authorization error.
            PersonView? personView = await AuthenticationData.GetPersonForUserAsync(userID);
            if (personView == null)
                throw new IOException($"UserID can not be found {userID}");

            // Verify SecurityUser has School access to requested user
            int schoolIDOfRequestor = db.SchoolPeople
                 .Where(j => foundSchoolIDs.Contains(j.SchoolID) &&
                           j.PersonID == personView.PersonID &&
                           j.IsActive == true)
                  .Select(x => x.SchoolID)
                  .FirstOrDefault();

            // FirstOrDefault returns 0 when no active link to a listed school exists, so 0 means
            // not found. Example: foundSchoolIDs [4] with the person linked to 4 but IsActive
            // false gives 0 and throws.
            if (schoolIDOfRequestor == 0)
                throw new UnauthorizedAccessException("You do not have access to this School");
        }

        public static void UserIDViewPersonIDRequestorIDCheck(int userID, int securityUserID,
            TDSContext db, List<int>? foundSchoolIDs = null)
        {
            // Same rules as the async version, with the person looked up synchronously.
            foundSchoolIDs ??= new List<int>();

            PersonView? personView = AuthenticationData.GetPersonForUser(userID);
            if (personView == null)
                throw new IOException($"UserID can not be found {userID}");

            // Verify SecurityUser has School access to requested user
            int schoolIDOfRequestor = db.SchoolPeople
                 .Where(j => foundSchoolIDs.Contains(j.SchoolID) &&
                           j.PersonID == personView.PersonID &&
                           j.IsActive == true)
                  .Select(x => x.SchoolID)
                  .FirstOrDefault();

            if (schoolIDOfRequestor == 0)
                throw new UnauthorizedAccessException("You do not have access to this School");
        }

        /// <summary>
        /// Makes sure the user has access to the record and school
        /// otherwise it raises an exception that it can not find the demographic.
        /// The user can be the user or by the demographic, or by a school, or by a district and school
        /// </summary>
        public static async Task RecordIDUserIDCheckAsync(int demographicID, int requestorID)
        {
            if (!string.IsNullOrWhiteSpace(demographicID.ToString()))
            {
                // Admins skip the ownership query entirely.
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorID);
                if (!hasAdmin)
                {
                    bool foundRecord = false;
                    using (TDSQueryContext tdsReadOnly = new TDSQueryContext())
                    {
                        // Passes only when exactly one row in the person demographic view has this
                        // demographic and this requestor as SecurityUserID; zero rows and two or
                        // more rows both throw.
                        foundRecord = await tdsReadOnly.PersonDemographicView<DemographicView>()
                                             .Where(x => x.DemographicID == demographicID)
                                             .Where(x => x.SecurityUserID == requestorID)
                                             .CountAsync() == 1;
                    }

                    if (!foundRecord)
                        MessageException.ThrowException(HttpStatusCode.Unauthorized, $"Record Not Found for your logged in user id");
                }
            }
        }

        public static async Task RecordIDDistrictIDCheckAsync(int demographicID, int requestorID)
        {
            if (!string.IsNullOrWhiteSpace(demographicID.ToString()))
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorID);
                if (!hasAdmin)
                {
                    bool foundRecord = false;
                    using (TDSQueryContext tdsReadOnly = new TDSQueryContext())
                    {
                        // Get the district the requestor works for
                        var Districts = await tdsReadOnly.DistrictPersonView<DistrictPersonView>()
                            .Where(x => x.UserID == requestorID)
                            .Select(x => x.DistrictID)
                            .ToListAsync();

                        // Schools linked to the requestor, deduplicated by GroupBy; used only for
                        // the special-ed narrowing below.
                        var schools = await tdsReadOnly.SchoolPersonView<SchoolPersonView>()
                            .Where(x => x.UserID == requestorID)
                            .GroupBy(x => x.SchoolID)
                            .Select(x => x.Key)
                            .ToListAsync();

                        // The demographic must lie in one of the requestor's districts; the
                        // in-memory district and school lists are sent to the database as value
                        // lists.
                        var query = tdsReadOnly.DistrictPersonView<DistrictDemographicView>()
                                            .Where(x => x.DemographicID == demographicID)
                                            .Where(x => Districts.Contains(x.DistrictID));

                        // Special Ed Test Admin can only access there own users, not other in title 1
                        if (await AuthenticationData.IsSpecialEdTestAdminAsync(requestorID))
                            query = query.Where(x => schools.Contains(x.SchoolID));

                        // Example: requestor in districts [2], demographic in district 2 at school
                        // 9. A special-ed test admin linked only to school 5 gets count 0 and is
                        // refused; other users get 1 and pass. A count of 2 also fails.
                        foundRecord = await query.CountAsync() == 1;
                    }

                    if (!foundRecord)
                        MessageException.ThrowException(HttpStatusCode.Unauthorized, $"Record Not Found for your logged in user id");
                }
            }
        }

        public static void RecordIDUserIDCheck(int demographicID, int requestorID)
        {
            if (!string.IsNullOrWhiteSpace(demographicID.ToString()))
            {
                // Runs the school-year check before the admin test, so it applies to admins too;
                // the async version does not call it.
                DataAccessSecurity.CurrentSchoolYearCheck();
                bool hasAdmin = AuthenticationData.CheckHasAdmin(requestorID).Result;
                if (!hasAdmin)
                {
                    bool foundRecord = false;
                    using (TDSQueryContext tdsReadOnly = new TDSQueryContext())
                    {
                        // Same exactly-one-row rule as RecordIDUserIDCheckAsync, counted
                        // synchronously.
                        var user = tdsReadOnly.PersonDemographicView<DemographicView>()
                                             .Where(x => x.DemographicID == demographicID)
                                             .Where(x => x.SecurityUserID == requestorID)
                                             .Count();
                        foundRecord = user == 1;
                    }

                    if (!foundRecord)
                        MessageException.ThrowException(HttpStatusCode.Unauthorized, $"Record Not Found for your logged in user id");
                }
            }
        }

        public static void RecordIDDistrictIDCheck(int demographicID, int requestorID)
        {
            if (!string.IsNullOrWhiteSpace(demographicID.ToString()))
            {
                // Same school-year check as RecordIDUserIDCheck, also ahead of the admin test.
                DataAccessSecurity.CurrentSchoolYearCheck();
                bool hasAdmin = AuthenticationData.CheckHasAdmin(requestorID).Result;
                if (!hasAdmin)
                {
                    bool foundRecord = false;
                    using (TDSQueryContext tdsReadOnly = new TDSQueryContext())
                    {
                        // Get the district the requestor works for
                        var Districts = tdsReadOnly.DistrictPersonView<DistrictPersonView>()
                            .Where(x => x.UserID == requestorID)
                            .Select(x => x.DistrictID).ToList();

                        var schools = tdsReadOnly.SchoolPersonView<SchoolPersonView>()
                            .Where(x => x.UserID == requestorID)
                            .GroupBy(x => x.SchoolID)
                            .Select(x => x.Key).ToList();

                        // Same district and special-ed narrowing as the async version, with
                        // IsSpecialEdTestAdmin called synchronously.
                        var query = tdsReadOnly.DistrictPersonView<DistrictDemographicView>()
                                            .Where(x => x.DemographicID == demographicID)
                                            .Where(x => Districts.Contains(x.DistrictID));

                        // Special Ed Test Admin can only access there own users, not other in title 1
                        if (AuthenticationData.IsSpecialEdTestAdmin(requestorID))
                            query = query.Where(x => schools.Contains(x.SchoolID));

                        var userCount = query.Count();
                        foundRecord = userCount == 1;
                    }

                    if (!foundRecord)
                        MessageException.ThrowException(HttpStatusCode.Unauthorized, $"Record Not Found for your logged in user id");
                }
            }
        }

        public static async Task<IQueryable<T>> ApplyViewFilters<T>(IQueryable<T> query, int requestorId)
        {
            // Admins get the query back unchanged; nothing is executed here, only filters are
            // added.
            bool hasAdmin = await new AuthenticationData().CheckHasAdminAsync(requestorId);
            if (!hasAdmin)
            {
                // Both lists are materialized before this context is disposed, so the returned
                // query depends only on the caller's context and these in-memory values.
                using (TDSContext tds = new TDSContext(ignoreGlobalFilters: true))
                {
                    // Get the district the requestor works for
                    var districts = await tds.DistrictPeople
                        .Join(tds.Users, dp => dp.PersonID, u => u.PersonID, (dp, u) => new { dp, u })
                       .Where(h => h.u.UserID == requestorId)
                      .Select(h => h.dp.DistrictID)
                       .ToListAsync();

                    var schools = await tds.SchoolPeople
                        .Join(tds.Users, dp => dp.PersonID, u => u.PersonID, (dp, u) => new { dp, u })
                       .Where(h => h.u.UserID == requestorId)
                       .GroupBy(x => x.dp.SchoolID)
                       .Select(x => x.Key)
                       .ToListAsync();

                    // EF.Property reads by name, so T must map a DistrictID property, and SchoolID
                    // for the special-ed step. Rows with a null DistrictID are dropped. Example:
                    // districts [2,6] keeps rows in district 2 or 6, and a user with no district
                    // links keeps no rows.
                    query = query.Where(x => EF.Property<int?>(x, "DistrictID") != null &&
                                             districts.Contains(EF.Property<int>(x, "DistrictID")));

                    // Special Ed Test Admin can only access there own users, not other in title 1
                    if (await AuthenticationData.IsSpecialEdTestAdminAsync(requestorId))
                        query = query.Where(x => EF.Property<int?>(x, "SchoolID") != null && schools.Contains(EF.Property<int>(x, "SchoolID")));
                }
            }
            return query;
        }

        public static string ArrayToString(IEnumerable<int> ids)
        {
            // Example: [3,7] gives "[3,7]", and an empty sequence gives "[]".
            if (ids.Any())
            {
                var concatenatedString = string.Join(",", ids);
                return $"[{concatenatedString}]";
            }
            else
                return "[]";
        }

        /// <summary>
        /// Delete all the people who are not active
        /// </summary>
        public static async Task CleanUpPersonSchoolDistrictsAsync(TDSContext db, List<int> PersonIDs)
        {
            // PersonIDs must not be empty, because "IN ()" is not valid T-SQL and the command
            // fails. The IDs are ints, so the list holds only digits and commas; for example,
            // [3,7] gives "IN (3,7)". The test DSY.IsActive = 0 rejects rows where the LEFT JOIN
            // found no year row (NULL), so only links to a school with an inactive year row and no
            // active year row are removed.
            await db.Database.ExecuteSqlRawAsync($@" DELETE SP
                FROM [dbo].[SchoolPerson] SP
                LEFT JOIN [dbo].[District_School_Year] DSY
                    ON SP.SchoolID = DSY.SchoolID
                WHERE SP.PersonID IN ({string.Join(",", PersonIDs)}) AND DSY.IsActive = 0
                AND NOT EXISTS (SELECT 1 FROM [dbo].[District_School_Year] A
                    WHERE A.SchoolID = SP.SchoolID AND A.IsActive = 1);");
            // Same rule as the SchoolPerson delete, keyed by DistrictID against
            // District_Schools_Year: a district link is removed only when the district has an
            // inactive year row and no active one.
            await db.Database.ExecuteSqlRawAsync($@" DELETE DP
                FROM [dbo].[DistrictPerson] DP
                    LEFT JOIN [dbo].[District_Schools_Year] DSY
                        ON DP.DistrictID = DSY.DistrictID
                WHERE DP.PersonID IN ({string.Join(",", PersonIDs)})
                AND DSY.IsActive = 0
                AND NOT EXISTS (SELECT 1 FROM [dbo].[District_Schools_Year] A
                    WHERE A.DistrictID = DP.DistrictID AND A.IsActive = 1);");
            // These four deletes run for the listed people whatever their year rows show. Unless
            // the caller's context has a transaction open, each statement commits on its own, so a
            // failure partway leaves the earlier deletes in place.
            await db.Database.ExecuteSqlRawAsync($@"DELETE FROM [dbo].[SecurityRolePerson] WHERE PersonID IN ({string.Join(",", PersonIDs)})");
            await db.Database.ExecuteSqlRawAsync($@"DELETE FROM [dbo].[ePerformanceCustomerPerson] WHERE PersonID IN ({string.Join(",", PersonIDs)})");
            await db.Database.ExecuteSqlRawAsync($@"DELETE FROM [dbo].[District_People] WHERE PersonID IN ({string.Join(",", PersonIDs)})");
            await db.Database.ExecuteSqlRawAsync($@"DELETE FROM [dbo].[School_People] WHERE PersonID IN ({string.Join(",", PersonIDs)})");
        }
    }
}
