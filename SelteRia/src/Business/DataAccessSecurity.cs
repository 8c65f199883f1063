/*
 * Guards data access by throwing UnauthorizedAccessException when a requesting user may not reach
 * the requested rows, and by returning quietly otherwise. Single-item overloads wrap their id in a
 * one-element list or array and forward it to the list overload. That overload returns at once for
 * an empty list or an administrator; otherwise it opens a TDSContext and runs one AnyAsync query
 * for any requested row whose school is outside RequestorSchoolIDs. The school checks instead read
 * the user's school links through AuthContext and also pass support users, and ArrayToString
 * formats the ids for each message.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Joins the ids with commas and no spaces for the exception messages, and the three
        /// overloads below repeat the same loop. For example {4, 7, 9} gives "4,7,9", a single id 4
        /// gives "4" and an empty sequence gives an empty string.
        /// </summary>
        private static string ArrayToString(IEnumerable<int> ids)
        {
            // The separator starts empty so nothing comes before the first id. It becomes a comma
            // only after the first append, so the result never ends with a comma.
            string separator = String.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (int id in ids)
            {
                sb.Append(separator);
                sb.Append(id);

                // Setting the comma after the append, rather than before, is what leaves the first
                // element unprefixed.
                separator = ",";
            }

            return sb.ToString();
        }

        /// <summary>
        /// StringBuilder has no Guid overload, so each id is appended through its ToString and
        /// shows in the standard hyphenated form.
        /// </summary>
        private static string ArrayToString(IEnumerable<Guid> ids)
        {
            string separator = String.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (Guid id in ids)
            {
                sb.Append(separator);
                sb.Append(id);

                separator = ",";
            }

            return sb.ToString();
        }

        /// <summary>
        /// Used by CheckSIFApplicationSessionAccess, whose ids are long.
        /// </summary>
        private static string ArrayToString(IEnumerable<long> ids)
        {
            string separator = String.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (long id in ids)
            {
                sb.Append(separator);
                sb.Append(id);

                separator = ",";
            }

            return sb.ToString();
        }

        /// <summary>
        /// Takes an array rather than a sequence. A null element appends nothing between its
        /// commas, so {"a", null, "b"} gives "a,,b".
        /// </summary>
        private static string ArrayToString(string[] ids)
        {
            string separator = String.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (string id in ids)
            {
                sb.Append(separator);
                sb.Append(id);

                separator = ",";
            }

            return sb.ToString();
        }

        /// <summary>
        /// Administrators and support users pass without a query. Anyone else needs a user row in
        /// the authentication store with a school link whose SchoolID equals schoolId.
        /// </summary>
        public static async Task CheckSchoolAccess(long schoolId, int requestorId)
        {
            // The support lookup runs only when the admin lookup returned false, because && stops
            // at the first false operand.
            if (!await SelteRia.Business.AuthenticationData.CheckHasAdmin(requestorId) 
                && !await SelteRia.Business.AuthenticationData.CheckHasSupport(requestorId))
            {
                using (AuthContext ctx = await AuthContext.GetContext())
                {
                    // AnyAsync is true only when the requestor's own user row carries a link to
                    // this school. A requestor with no user row and a school id with no link both
                    // lead to the throw.
                    if (!await ctx.Users.Include(a => a.Schools).AnyAsync(a => a.UserID == requestorId && a.Schools.Any(b=>b.SchoolID == schoolId)))
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the school {0}", schoolId));
                }
            }
        }

        public static async Task CheckCampusAccess(int itemId, int requestorId)
        {
            await CheckCampusAccess(new List<int> { itemId }, requestorId);
        }
        /// <summary>
        /// ids is read by Any, then again inside the query and again in the message, so a lazily
        /// built sequence is enumerated several times.
        /// </summary>
        public static async Task CheckCampusAccess(IEnumerable<int> ids, int requestorId)
        {
            // An empty list passes even for a non-admin, because Any short-circuits before the
            // admin lookup runs.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                // schoolIds is still an unexecuted query, so it is folded into the campus test and
                // both run as a single database query.
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Only campuses that exist and sit outside the requestor's schools refuse. For
                // example, with ids {2, 99}, campus 2 in school 5, the requestor linked to school
                // 5 and no campus 99, no row matches and the call returns.
                if (await db.Campuses.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the campuses {ArrayToString(ids)}");
            }
        }

        public static async Task CheckYearLevelAccess(int itemId, int requestorId)
        {
            await CheckYearLevelAccess(new List<int> { itemId }, requestorId);
        }
        /// <summary>
        /// Year levels carry their own SchoolID, so the rule is the campus rule applied to
        /// YearLevels.
        /// </summary>
        public static async Task CheckYearLevelAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                if (await db.YearLevels.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the year levels {ArrayToString(ids)}");
            }
        }

        public static async Task CheckTermDatesAccess(int itemId, int requestorId)
        {
            await CheckTermDatesAccess(new List<int> { itemId }, requestorId);
        }
        /// <summary>
        /// Term dates are reached through their campus rather than through a school column of their
        /// own.
        /// </summary>
        public static async Task CheckTermDatesAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // The school tested is that of the campus whose ID equals the term date's
                // CampusID, and it must be one of the requestor's linked schools.
                if (await db.TermDates.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(db.Campuses.Where(c => c.ID == p.CampusID).Select(c => c.SchoolID).FirstOrDefault())))
                    throw new UnauthorizedAccessException($"You do not have access to the term dates {ArrayToString(ids)}");
            }
        }

        public static async Task CheckSAMLIdentityProviderAccess(int samlIndentityProviderId, int requestorId)
        {
            await CheckSAMLIdentityProviderAccess(new List<int> { samlIndentityProviderId }, requestorId);
        }
        /// <summary>
        /// Same rule as the campus check, keyed on the provider's Id property.
        /// </summary>
        public static async Task CheckSAMLIdentityProviderAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                if (await db.SAMLIdentityProviders.AnyAsync(p => ids.Contains(p.Id) && !schoolIds.Contains(p.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the SAML identity providers {ArrayToString(ids)}");
            }
        }


        public static async Task CheckSchedulerSchoolAccess(int schoolId, int requestorId)
        {
            // Administrators return here without calling CheckSchoolAccess. Other users go on to
            // that check, which also lets support users pass.
            if (!await SelteRia.Business.AuthenticationData.CheckHasAdmin(requestorId)) //bypass check if admin section 
                await CheckSchoolAccess(schoolId, requestorId);
        }

        /// <summary>
        /// Same flow as the school-id overload, but the school is named by its key.
        /// </summary>
        public static async Task CheckSchoolAccess(string schoolKey, int requestorId)
        {
            if (!await SelteRia.Business.AuthenticationData.CheckHasAdmin(requestorId) 
                && !await SelteRia.Business.AuthenticationData.CheckHasSupport(requestorId))
            {
                using (AuthContext ctx = await AuthContext.GetContext())
                {
                    // Matches through each link's School navigation, so the requestor needs a link
                    // to a school whose SchoolKey equals schoolKey exactly.
                    if (!await ctx.Users.Include(a => a.Schools).AnyAsync(a => a.UserID == requestorId && a.Schools.Any(b=>b.School.SchoolKey == schoolKey)))
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the school {0}", schoolKey));
                }
            }
        }

        /// <summary>
        /// Unlike the per-item checks, an empty list still runs the admin and support lookups, and
        /// it then passes because both counts below are zero.
        /// </summary>
        public static async Task CheckSchoolAccess(IEnumerable<int> ids, int requestorId)
        {
            if (!await SelteRia.Business.AuthenticationData.CheckHasAdmin(requestorId)
                && !await SelteRia.Business.AuthenticationData.CheckHasSupport(requestorId))
            {
                using (AuthContext ctx = await AuthContext.GetContext())
                {
                    // Counts the requestor's school links whose SchoolID is among ids. Count is
                    // the synchronous LINQ call, so the query runs before the comparison without
                    // an await.
                    var countOfRequestedIDs = ctx.Users.Include(a => a.Schools)
                        .Where(a => a.UserID == requestorId)
                        .SelectMany(a => a.Schools)
                        .Count(b => ids.Contains((int)b.SchoolID));

                    // Compares against the distinct requested ids, so repeated ids do not raise
                    // the target. For example, ids {3, 5, 5} with links to schools {3, 5, 9} give
                    // 2 == 2 and pass, while links to {3} alone give 1 != 2 and throw. The message
                    // names only the first requested id.
                    if (countOfRequestedIDs != ids.Distinct().Count())
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the school {0}", ids.FirstOrDefault()));
                }
            }
        }

        public static async Task CheckClientSystemAccess(int clientSystemId, int requestorId)
        {
            await CheckClientSystemAccess(new List<int> { clientSystemId }, requestorId);
        }

        /// <summary>
        /// Administrators and support users skip the check. Everyone else goes to
        /// AssertClientSystemAccess with the ids unchanged, an empty list included.
        /// </summary>
        public static async Task CheckClientSystemAccess(IEnumerable<int> ids, int requestorId)
        {
            if (!await SelteRia.Business.AuthenticationData.CheckHasAdmin(requestorId)
                && !await SelteRia.Business.AuthenticationData.CheckHasSupport(requestorId))
                await AssertClientSystemAccess(ids, requestorId);
        }

        public static async Task CheckSIFApplicationAccess(int id, int requestorId)
        {
            await CheckSIFApplicationAccess(new List<int> { id }, requestorId);
        }
        /// <summary>
        /// Registered applications have no school column of their own in this query.
        /// </summary>
        public static async Task CheckSIFApplicationAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // The school that decides is that of the owning client system, reached through the
                // ClientSystem navigation.
                if (await db.RegisteredApplications.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.ClientSystem.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the SIF applications {ArrayToString(ids)}");
            }
        }

        public static async Task CheckSIFConsumptionAccess(int id, int requestorId)
        {
            await CheckSIFConsumptionAccess(new List<int> { id }, requestorId);
        }
        public static async Task CheckSIFConsumptionAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // SIFConsumptions holds a nullable SchoolID, and the comparison is made on its
                // Value.
                if (await db.SIFConsumptions.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.SchoolID.Value)))
                    throw new UnauthorizedAccessException($"You do not have access to the SIF consumptions {ArrayToString(ids)}");
            }
        }

        public static async Task CheckSIFApplicationSessionAccess(long id, int requestorId)
        {
            await CheckSIFApplicationSessionAccess(new List<long> { id }, requestorId);
        }
        public static async Task CheckSIFApplicationSessionAccess(IEnumerable<long> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Sessions reach a school two navigations away, through ApplicationKeyNavigation
                // and then ClientSystem. The ids here are long, so the long overload of
                // ArrayToString builds the message.
                if (await db.ConsumerSessions.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.ApplicationKeyNavigation.ClientSystem.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the SIF application sessions {ArrayToString(ids)}");
            }
        }

        public static async Task CheckLissConsumptionAccess(int id, int requestorId)
        {
            await CheckLissConsumptionAccess(new List<int> { id }, requestorId);
        }
        public static async Task CheckLissConsumptionAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // LISS consumptions carry their own SchoolID, so this is the campus rule again.
                if (await db.LISSConsumptions.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the LISS consumptions {ArrayToString(ids)}");
            }
        }

        public static async Task CheckFileLockAccess(int fileLockId, Guid? authenticationToken, int requestorId)
        {
            await CheckFileLockAccess(new List<int> { fileLockId }, authenticationToken, requestorId);
        }

        public static async Task CheckFileLockAccess(IEnumerable<int> ids, Guid? authenticationToken, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // A file lock with a null SchoolID never refuses, so non-admins pass for locks
                // that are not tied to a school. Only locks tied to a school outside the
                // requestor's set throw.
                if (await db.FileLocks.AnyAsync(p => ids.Contains(p.ID) && p.SchoolID != null && !schoolIds.Contains(p.SchoolID.Value)))
                    throw new UnauthorizedAccessException($"You do not have access to the file locks {ArrayToString(ids)}");
            }
        }

        public static async Task CheckPersonAccess(int personId, int requestorId)
        {
            await CheckPersonAccess(new List<int> { personId }, requestorId);
        }

        /// <summary>
        /// Person access is decided by Check_Access_School_Person, which, unlike the campus-style
        /// checks, also refuses ids that match no person linked to the requestor's schools.
        /// </summary>
        public static async Task CheckPersonAccess(IEnumerable<int> ids, int requestorId)
        {
            await Check_Access_School_Person(ids, requestorId);
        }

        public static async Task CheckContactAccess(int contactId, int requestorId)
        {
            await CheckContactAccess(new List<int> { contactId }, requestorId);
        }

        public static async Task CheckContactAccess(IEnumerable<int> ids, int requestorId)
        {
            // Contact ids go to the same person check, so they are tested as person ids.
            await Check_Access_School_Person(ids, requestorId);
        }

        public static async Task CheckResourceAccess(int resourceId, int requestorId)
        {
            await CheckResourceAccess(new List<int> { resourceId }, requestorId);
        }

        public static async Task CheckResourceAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Resources use Id and SchoolId casing, and the rule is otherwise the campus rule.
                if (await db.SchoolResources.AnyAsync(p => ids.Contains(p.Id) && !schoolIds.Contains(p.SchoolId)))
                    throw new UnauthorizedAccessException($"You do not have access to the resources {ArrayToString(ids)}");
            }
        }

        public static async Task CheckMultiSiteAdminAccess(int userId)
        {
            // Only the multi-site admin lookup decides here. No separate admin or support bypass
            // is tested in this method, and userId is the user being checked.
            if (!await SelteRia.Business.AuthenticationData.CheckMultiSiteAdmin(userId))
                throw new UnauthorizedAccessException("You must have multi-site admin access in order to share users between schools.");

        }

        public static async Task CheckUserAccess(long userId, int requestorId)
        {
            // Wraps the id in a one-element array and forwards it to UserAccess, which takes the
            // requestor first and the ids second.
            await UserAccess(requestorId, new long[] { userId });
        }

        public static async Task CheckUserAccess(IEnumerable<long> ids, int requestorId)
        {
            await UserAccess(requestorId, ids);
        }


        public static async Task CheckUserSetAccess(Guid setId, int requestorId)
        {
            await CheckUserSetAccess(new List<Guid> { setId }, requestorId);
        }

        public static async Task CheckUserSetAccess(IEnumerable<Guid> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // User sets are keyed by the Guid SetID, so the message lists the ids through the
                // Guid overload of ArrayToString.
                if (await db.UserSets.AnyAsync(p => ids.Contains(p.SetID) && !schoolIds.Contains(p.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the user sets {ArrayToString(ids)}");
            }
        }

        public static async Task CheckUserAccess(string userCode, int requestorId)
        {
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Needs a user with this Username whose person is linked through SchoolPeople to
                // one of the requestor's schools. Unlike the list checks, a username that matches
                // no user also throws.
                if (!await db.Users.AnyAsync(p => p.Username == userCode && db.SchoolPeople.Any(sp => sp.PersonID == p.PersonID && schoolIds.Contains(sp.SchoolID))))
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access User with userCode: {userCode}");
            }
        }

        public static async Task CheckPersonAddressAccess(int addressId, int requestorId)
        {
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // The address must belong to a person linked to one of the requestor's schools. An
                // address held only by a school does not pass here, unlike in CheckAddressAccess,
                // and an unknown address id throws.
                if (!await db.PersonAddresses.AnyAsync(p => p.AddressID == addressId && db.SchoolPeople.Any(sp => sp.PersonID == p.PersonID && schoolIds.Contains(sp.SchoolID))))
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Address with addressId: {addressId}");
            }
        }

        public static async Task CheckSchoolAddressAccess(int addressId, int requestorId)
        {
            // Forwards to CheckAddressAccess, which accepts an address linked either to one of the
            // requestor's schools or to a person in one. There an id with no Addresses row passes.
            await CheckAddressAccess(addressId, requestorId);
        }

        public static async Task CheckPersonNumberAccess(int numberId, int requestorId)
        {
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Same person-link rule as the person address check, applied to PersonNumbers. An
                // unknown number id throws.
                if (!await db.PersonNumbers.AnyAsync(p => p.NumberID == numberId && db.SchoolPeople.Any(sp => sp.PersonID == p.PersonID && schoolIds.Contains(sp.SchoolID))))
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Phone with phoneId: {numberId}");
            }
        }

        public static async Task CheckSchoolNumberAccess(int numberId, int requestorId)
        {
            // School number ids go to the general number check, which also accepts numbers of
            // people in the requestor's schools.
            await CheckNumberAccess(numberId, requestorId);
        }

        public static async Task CheckPersonEmailAccess(int emailId, int requestorId)
        {
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Same person-link rule applied to PersonEmailAddresses. An email id with no
                // person link to the requestor's schools throws.
                if (!await db.PersonEmailAddresses.AnyAsync(p => p.EmailAddressID == emailId && db.SchoolPeople.Any(sp => sp.PersonID == p.PersonID && schoolIds.Contains(sp.SchoolID))))
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Email with emailId: {emailId}");
            }
        }

        public static async Task CheckSchoolEmailAccess(int emailId, int requestorId)
        {
            // School email ids go to CheckPrimaryEmailAccess, which applies the same
            // school-or-person rule used for addresses and numbers.
            await CheckPrimaryEmailAccess(emailId, requestorId);
        }

        public static async Task CheckFolderAccess(int folderId, int requestorId)
        {
            await CheckFolderAccess(new List<int> { folderId }, requestorId);
        }
        public static async Task CheckFolderAccess(IEnumerable<int> ids, int requestorId)
        {
            await VerifyAccessForFolders(ids, requestorId);
        }

        public static async Task CheckArchiveGroupAccess(int archiveGroupId, int requestorId)
        {
            await CheckArchiveGroupAccess(new List<int> { archiveGroupId }, requestorId);
        }
        public static async Task CheckArchiveGroupAccess(IEnumerable<int> ids, int requestorId)
        {
            await VerifyAdminAccessToArchiveGroups(ids, requestorId);
        }

        public static async Task CheckStudentAccess(int studentId, int requestorId)
        {
            await CheckStudentAccess(new List<int> { studentId }, requestorId);
        }
        public static async Task CheckStudentAccess(IEnumerable<int> ids, int requestorId)
        {
            await AssertHasAccessToStudents(ids, requestorId);
        }

        public static async Task CheckStudentAccess(string studentCode, int requestorId)
        {
            await AssertHasAccessToStudents(studentCode, requestorId);
        }

        public static async Task CheckTeacherAccess(int teacherId, int requestorId)
        {
            await CheckTeacherAccess(new List<int> { teacherId }, requestorId);
        }
        public static async Task CheckTeacherAccess(IEnumerable<int> ids, int requestorId)
        {
            await ConfirmTeacherIDs(ids, requestorId);
        }

        public static async Task CheckTeacherAccess(string teacherCode, int requestorId)
        {
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // The teacher is found by Code, and the teacher's person must be linked to one of
                // the requestor's schools. A code that matches no teacher throws.
                if (!await db.Teachers.AnyAsync(p => p.Code == teacherCode && db.SchoolPeople.Any(sp => sp.PersonID == p.PersonID && schoolIds.Contains(sp.SchoolID))))
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Teacher with teacherCode: {teacherCode}");
            }
        }

        public static async Task CheckSubjectAccess(int subjectId, int requestorId)
        {
            await CheckSubjectAccess(new List<int> { subjectId }, requestorId);
        }
        public static async Task CheckSubjectAccess(IEnumerable<int> ids, int requestorId)
        {
            await CheckSubject(ids, requestorId);
        }
        public static async Task CheckSubjectAccess(string subjectCode, int requestorId)
        {
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Subjects carry their own SchoolID, so no person link is involved. A code that
                // matches no subject in the requestor's schools throws, even when the same code
                // exists in another school.
                if (!await db.Subjects.AnyAsync(p => p.Code == subjectCode && schoolIds.Contains(p.SchoolID)))
                    throw new UnauthorizedAccessException($"UserID: {requestorId} is not authorized to access Subject with subjectCode: {subjectCode}");
            }
        }

        public static async Task CheckSOFAccess(int sofId, int requestorId)
        {
            await CheckSOFAccess(new List<int> { sofId }, requestorId);
        }
        public static async Task CheckSOFAccess(IEnumerable<int> ids, int requestorId)
        {
            await AssertAccessToSofs(ids, requestorId);
        }
    

        /// <summary>
        /// The schools the requestor's person is linked to (SchoolPeople joined to Users), as the
        /// sibling checks query them.
        /// </summary>
        private static IQueryable<int> RequestorSchoolIDs(TDSContext db, int requestorId)
        {
            // Returned as an unexecuted query, so each caller folds it into its own AnyAsync and
            // no separate round trip is made. A requestor with no user or no SchoolPeople row
            // yields an empty set, and then every existing requested row refuses.
            return db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                .Where(x => x.v.UserID == requestorId).Select(x => x.u.SchoolID);
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the calendar's school.
        /// With throwException false nothing is thrown and the result says whether access is held.
        /// </summary>
        public static async Task<bool> CheckCalendarAccess(int calendarId, int requestorId, bool throwException = true)
        {
            // With throwException true, a refusal escapes unchanged. With false, the when filter
            // turns only UnauthorizedAccessException into false, and any other exception type
            // still escapes.
            try
            {
                await CheckCalendarAccess(new int[] { calendarId }, requestorId);
                return true;
            }
            catch (UnauthorizedAccessException) when (!throwException)
            {
                return false;
            }
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific calendars
        /// </summary>
        public static async Task CheckCalendarAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // The calendar rule is the campus rule, keyed on the calendar's Id.
                if (await db.DO_Calendars.AnyAsync(p => ids.Contains(p.Id) && !schoolIds.Contains(p.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the calendars {ArrayToString(ids)}");
            }
        }

        public static async Task CheckFacultyAccess(int facultyId, int requestorId)
        {
            await CheckFacultyAccess(new int[] { facultyId }, requestorId);
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific faculties
        /// </summary>
        public static async Task CheckFacultyAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // The faculty rule is the campus rule, keyed on the faculty's ID.
                if (await db.Faculties.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the faculties {ArrayToString(ids)}");
            }
        }

        public static async Task CheckFacultyAccess(string facultyCode, int requestorId)
        {
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // A faculty code must match a faculty in one of the requestor's schools. A code
                // that matches none throws, unlike the id overload, which passes unknown ids.
                if (!await db.Faculties.AnyAsync(p => p.Code == facultyCode && schoolIds.Contains(p.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the faculty {facultyCode}");
            }
        }

        public static async Task CheckRoomAccess(int roomId, int requestorId)
        {
            await CheckRoomAccess(new int[] { roomId }, requestorId);
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the specific Rooms
        /// </summary>
        public async static Task CheckRoomAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // The linked set is built from the room's own School.SchoolPeople joined to
                    // Users. It holds the room's school only when the requestor's person is among
                    // that school's people, so the room passes exactly then.
                    if (await db.Rooms.Where(p => ids.Contains(p.ID) && !p.School.SchoolPeople.Join(db.Users,
                            u => u.PersonID,
                            v => v.PersonID,
                            (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the rooms {ArrayToString(ids)}");
                }
            }
        }
        

        public static async Task CheckAddressAccess(int addressId, int requestorId)
        {
            await CheckAddressAccess(new int[] { addressId }, requestorId);
        }

        /// <summary>
        /// An exception is thrown if any address is linked neither to a person nor to a school
        /// of the requestor's schools
        /// </summary>
        public static async Task CheckAddressAccess(IEnumerable<int> ids, int requestorId)
        {
            // The same empty and admin shortcut as the other list checks.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // An address throws only when both the school link and the person link fail. For
                // example, address 8 linked to school 3 passes for a requestor in school 3, while
                // address 9 linked only to a person of school 6 throws for that requestor. Ids
                // with no Addresses row never throw.
                if (await db.Addresses.AnyAsync(p => ids.Contains(p.ID)
                    && !db.SchoolAddresses.Any(a => a.AddressID == p.ID && schoolIds.Contains(a.SchoolID))
                    && !db.PersonAddresses.Any(a => a.AddressID == p.ID && db.SchoolPeople.Any(sp => sp.PersonID == a.PersonID && schoolIds.Contains(sp.SchoolID)))))
                    throw new UnauthorizedAccessException($"You do not have access to the addresses {ArrayToString(ids)}");
            }
        }

        public static async Task CheckNumberAccess(int numberId, int requestorId)
        {
            await CheckNumberAccess(new int[] { numberId }, requestorId);
        }

        /// <summary>
        /// An exception is thrown if any number is linked neither to a person nor to a school
        /// of the requestor's schools
        /// </summary>
        public static async Task CheckNumberAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // The number rule is the address rule, through SchoolNumbers for the school link
                // and PersonNumbers with SchoolPeople for the person link.
                if (await db.Numbers.AnyAsync(p => ids.Contains(p.ID)
                    && !db.SchoolNumbers.Any(a => a.NumberID == p.ID && schoolIds.Contains(a.SchoolID))
                    && !db.PersonNumbers.Any(a => a.NumberID == p.ID && db.SchoolPeople.Any(sp => sp.PersonID == a.PersonID && schoolIds.Contains(sp.SchoolID)))))
                    throw new UnauthorizedAccessException($"You do not have access to the numbers {ArrayToString(ids)}");
            }
        }

        public static async Task CheckPrimaryEmailAccess(int emailAddressId, int requestorId)
        {
            await CheckPrimaryEmailAccess(new int[] { emailAddressId }, requestorId);
        }

        /// <summary>
        /// An exception is thrown if any email address is linked neither to a person nor to a
        /// school of the requestor's schools
        /// </summary>
        public static async Task CheckPrimaryEmailAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // The email rule is the address rule, through SchoolEmailAddresses and
                // PersonEmailAddresses.
                if (await db.EmailAddresses.AnyAsync(p => ids.Contains(p.ID)
                    && !db.SchoolEmailAddresses.Any(a => a.EmailAddressID == p.ID && schoolIds.Contains(a.SchoolID))
                    && !db.PersonEmailAddresses.Any(a => a.EmailAddressID == p.ID && db.SchoolPeople.Any(sp => sp.PersonID == a.PersonID && schoolIds.Contains(sp.SchoolID)))))
                    throw new UnauthorizedAccessException($"You do not have access to the email addresses {ArrayToString(ids)}");
            }
        }
    

        public static async Task CheckFacultiesArchiveAccess(int itemId, int requestorId)
        {
            await CheckFacultiesArchiveAccess(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the schools of the
        /// archives holding the Faculties Archives
        /// </summary>
        public static async Task CheckFacultiesArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // The inner join means a faculty archive whose Archive_TDID finds no TD yields no
                // row and never throws. The school tested is the archived TD's, not a column of
                // the archive row itself.
                if (await (from p in db.Archive_Faculties
                           join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                           where ids.Contains(p.ID) && !schoolIds.Contains(q.SchoolID)
                           select p.ID).AnyAsync())
                    throw new UnauthorizedAccessException($"You do not have access to the Faculties Archives {ArrayToString(ids)}");
            }
        }

        public static async Task CheckCoursesArchiveAccess(int itemId, int requestorId)
        {
            await CheckCoursesArchiveAccess(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the schools of the
        /// archives holding the Courses Archives
        /// </summary>
        public static async Task CheckCoursesArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Course archives follow the same rule: the school comes from the joined
                // Archive_TDs row.
                if (await (from p in db.Archive_Courses
                           join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                           where ids.Contains(p.ID) && !schoolIds.Contains(q.SchoolID)
                           select p.ID).AnyAsync())
                    throw new UnauthorizedAccessException($"You do not have access to the Courses Archives {ArrayToString(ids)}");
            }
        }

        public static async Task CheckDaysArchiveAccess(int itemId, int requestorId)
        {
            await CheckDaysArchiveAccess(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the schools of the
        /// archives holding the Days Archives
        /// </summary>
        public static async Task CheckDaysArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Day archives follow the same join-through-TD rule.
                if (await (from p in db.Archive_Days
                           join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                           where ids.Contains(p.ID) && !schoolIds.Contains(q.SchoolID)
                           select p.ID).AnyAsync())
                    throw new UnauthorizedAccessException($"You do not have access to the Days Archives {ArrayToString(ids)}");
            }
        }

        public static async Task CheckTimeframeArchiveAccess(int itemId, int requestorId)
        {
            await CheckTimeframeArchiveAccess(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// An exception is thrown if the requestor does not have access to the schools of the
        /// archives holding the Timeframe Archives
        /// </summary>
        public static async Task CheckTimeframeArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Timeframe archives key on Id, and otherwise follow the same join-through-TD
                // rule.
                if (await (from p in db.Archive_Timeframes
                           join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                           where ids.Contains(p.Id) && !schoolIds.Contains(q.SchoolID)
                           select p.Id).AnyAsync())
                    throw new UnauthorizedAccessException($"You do not have access to the Timeframe Archives {ArrayToString(ids)}");
            }
        }
    

        /// <summary>
        /// Empty ids skip every check. Administrators are passed without a query. Otherwise the
        /// call throws if any requested archive period belongs to a school the requestor is not
        /// linked to. ids is enumerated more than once, so it should be a materialized collection.
        /// </summary>
        public static async Task Check_Access_School_PeriodArchives(int id, int requestorId) => await Check_Access_School_PeriodArchives(new int[] { id }, requestorId);

        public static async Task Check_Access_School_PeriodArchives(IEnumerable<int> ids, int requestorId)
        {
            // An empty list returns before the admin lookup, so it never throws.
            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using(TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // The subquery gives the school ids linked to the requestor's person. The
                        // whole test runs as one database query, and only ids found in
                        // Archive_Periods with a matching Archive_TD are tested.
                        if (await (from p in db.Archive_Periods
                                   join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                                   where ids.Contains(p.ID)
                                   && !(from u in db.SchoolPeople
                                          join v in db.Users on u.PersonID equals v.PersonID
                                          where v.UserID.Equals(requestorId)
                                          select u.SchoolID).Contains(q.SchoolID)
                                   select p.ID).AnyAsync())
                        {
                            // The message lists every requested id, not only the refused ones.
                            throw new UnauthorizedAccessException($"You do not have access to the Periods Archives {ArrayToString(ids)}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every requested person must share at least one school with the requestor. An id with no
        /// such link fails, whether or not the person exists.
        /// </summary>
        public static async Task Check_Access_School_Person(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                // Administrators skip both the query and the difference test below.
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using(TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // Distinct keeps the result small when a person shares several schools
                        // with the requestor.
                        List<int> accessibleIds = await (from sp in db.SchoolPeople
                                   where ids.Contains(sp.PersonID)
                                   && (from u in db.SchoolPeople
                                          join v in db.Users on u.PersonID equals v.PersonID
                                          where v.UserID.Equals(requestorId)
                                          select u.SchoolID).Contains(sp.SchoolID)
                                   select sp.PersonID).Distinct().ToListAsync();

                        // Except also removes duplicates. For example, ids {4, 7, 7} with
                        // accessible {4} leave {7}, so the call throws. With accessible {4, 7}
                        // nothing is left and the call returns.
                        if (ids.Except(accessibleIds).Any())
                        {
                            // The message lists every requested person id, not only those left
                            // after Except.
                            throw new UnauthorizedAccessException($"You do not have access to the School Users for Person ID {ArrayToString(ids)}");
                        }
                    }
                }
            }
        }
    

        /// <summary>
        /// Checks to see if the requestor can access the list of TDFX IDs passed in.  
        /// If the list is not empty, the requestor is not an admin and the list has in it an ID
        /// the requestor cannot access it will throw an exception
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task CheckListForTDFX(int id, int requestorId) => await CheckListForTDFX(new int[] { id }, requestorId);

        /// <summary>
        /// The nested ifs without braces act as one condition, so the context is opened only for a
        /// non-empty list from a non-admin. Any TDFX whose SchoolID is outside the requestor's
        /// schools refuses the whole list, and ids matching no TDFX never do.
        /// </summary>
        public static async Task CheckListForTDFX(IEnumerable<int> ids, int requestorId)
        {
            // if the tdfx list is not empty and the user does not have the admin role check access
            if (ids.Any())
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        //perform check to see if any of the tdfx in the list do not exist in the list of tdfx that they have access to
                        if (await db.TDFXes.Where(p => ids.Contains(p.ID) &&
                                !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new {u, v }).Where(v => v.v.UserID == requestorId).Select(pair => pair.u.SchoolID).Contains(p.SchoolID))
                            .AnyAsync())
                            throw new UnauthorizedAccessException($"You do not have access to the tdfx {ArrayToString(ids)}");
                    }
        }
    

        public async static Task CheckSubject(IEnumerable<int> ids, int requestorId)
        {
            // An empty list returns without the admin lookup or any query, so it never throws.
            if (ids.Any())
            {
                // Administrators skip the school check entirely.
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Refuses the whole batch if even one requested subject belongs to a
                        // school the requestor is not linked to, through SchoolPeople joined to
                        // Users on PersonID. IDs that match no subject produce no row, so they
                        // never cause a refusal.
                        var invalidSubject = await db.Subjects.AnyAsync((p) => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users,
                                        u => u.PersonID,
                                        v => v.PersonID,
                                        (u, v) => new { u, v }).Where(pair => pair.v.UserID == requestorId)
                                .Select(pair => pair.u.SchoolID).Contains(p.SchoolID));
                        // The message lists every requested subject id, not only the refused ones.
                        if (invalidSubject)
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the subject {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    

        /// <summary>
        /// Both DOF overloads forward to RestrictDofAccessAsync, so DOF checks follow its rule.
        /// </summary>
        public static async Task CheckDOFAccess(int id, int requestorId) => await RestrictDofAccessAsync(new int[] { id }, requestorId);

        public static async Task CheckDOFAccess(IEnumerable<int> ids, int requestorId) => await RestrictDofAccessAsync(ids, requestorId);

        /// <summary>
        /// Whether the signed-in user may act on every row of the table, not only on the rows they
        /// recycled themselves: central admin and support users may, others need write access at
        /// admin scope to the permission the table belongs to.
        /// </summary>
        public static async Task<bool> CheckTable(Definitions.Enumerators.TablePermission permission, Definitions.TableName table)
        {
            // The user comes from the session, not from a parameter, so the answer depends on who
            // is signed in when the call runs.
            int userId = ZenvaFen.Session.SessionAccess.UserID;
            // Central admin or support returns true before any permission lookup.
            if (await AuthenticationData.CheckHasAdminOrSupport(userId))
                return true;

            // The level read is the admin-scope level for the School permission.
            var level = (await AuthenticationData.GetUserPermissions(userId)).GetAdminPermission(ZenvaFen.Security.Security.Permission.School);
            // Only WriteAccess and ReadWriteAccess give true, so a read-only level, or any other
            // level, gives false.
            return level == ZenvaFen.Security.Security.AccessLevel.WriteAccess || level == ZenvaFen.Security.Security.AccessLevel.ReadWriteAccess;
        }

        /// <summary>
        /// Wraps the id in a one-element array for the list overload.
        /// </summary>
        public static async Task RestrictDofAccessAsync(int id, int requestorId) => await RestrictDofAccessAsync(new int[] { id }, requestorId);

        /// <summary>
        /// requestorId defaults to 0 when omitted, and that value goes through the same admin
        /// lookup and school query as any other id.
        /// </summary>
        public static async Task RestrictDofAccessAsync(IEnumerable<int> ids, int requestorId = 0)
        {
            // Empty ids or an administrator skip all checks.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                // Uses the parameterless context constructor, where the other checks name the
                // Primary connection type.
                using var db = new TDSContext();
                // Refuses when any requested DOF has a school not linked to the requestor's person;
                // ids matching no DOF never cause refusal.
                if (await db.DOFs.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(h => h.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID)).AnyAsync())
                throw new UnauthorizedAccessException($"You do not have access to the dof {ArrayToString(ids)}");
            }
        }
    }
}
