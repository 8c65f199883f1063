/*
 * Access guards for many record kinds, each taking one id or a list plus the requestor's user id.
 * Each returns normally when access is allowed and throws when it is not. Every single-id overload
 * wraps its id in a one-element array and calls the list overload, so each rule is written once.
 * Admins, as reported by AuthenticationData.CheckHasAdmin, pass without any record query. Other
 * users are matched either on record school ids against the requestor's schools, or on WP_FileID
 * against the files from GetWPScopePermittedFiles. Setting writes are checked separately against
 * NVPAccessLevels and the user's scope permissions.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Security;
using static ZenvaFen.Security.Security;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Wrapping the id in a one-element array keeps the single and batch paths under the same
        /// rule.
        /// </summary>
        public static async Task CheckTTMeetingAccess(long itemId, int requestorId)
        {
            await CheckTTMeetingAccess(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// The list overload adds nothing of its own and passes the ids straight to
        /// CheckHasAccessTTMeeting.
        /// </summary>
        public static async Task CheckTTMeetingAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckHasAccessTTMeeting(ids, requestorId);
        }

        public static async Task CheckSOFileAccess(int itemId, int requestorId)
        {
            await CheckSOFileAccess(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// Refuses the whole batch when any requested SO_Files row belongs to a school outside the
        /// requestor's schools. Only rows that exist are tested, so an id with no SO_Files row
        /// never causes a refusal.
        /// </summary>
        public static async Task CheckSOFileAccess(IEnumerable<int> ids, int requestorId)
        {
            // The && short-circuits, so an empty list skips both the admin lookup and the database
            // context.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                // These are the requestor's school ids, used below only through Contains against
                // each row's SchoolID.
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // AnyAsync stops at the first offending row. For ids {3, 8}, where file 8 sits in
                // a school the requestor lacks, the check throws and the message lists both 3 and
                // 8, not just 8.
                if (await db.SO_Files.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the SO files {ArrayToString(ids)}");
            }
        }

        public static async Task CheckSOLinkAccess(long itemId, int requestorId)
        {
            await CheckSOLinkAccess(new[] { itemId }, requestorId);
        }

        public static async Task CheckSOLinkAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckSOLinksAccess(ids, requestorId);
        }

        public static async Task CheckSOViewAccess(long itemId, int requestorId)
        {
            await CheckSOViewAccess(new[] { itemId }, requestorId);
        }

        public static async Task CheckSOViewAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckHasAccessToSOViews(requestorId, ids);
        }

        public static async Task CheckSOSubjectAccess(long itemId, int requestorId)
        {
            await CheckSOSubjectAccess(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// Subjects carry no school of their own, so each one is judged by the school of its parent
        /// file, reached through the SO_File navigation.
        /// </summary>
        public static async Task CheckSOSubjectAccess(IEnumerable<long> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // As with SO files, a requested subject id with no row cannot match, so it never
                // refuses the request.
                if (await db.SO_Subjects.AnyAsync(p => ids.Contains(p.ID) && !schoolIds.Contains(p.SO_File.SchoolID)))
                    throw new UnauthorizedAccessException($"You do not have access to the SO subjects {ArrayToString(ids)}");
            }
        }

        public static async Task CheckSOStudentAccess(long itemId, int requestorId)
        {
            await CheckSOStudentAccess(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// The rule lives in SO_StudentIBelong; this overload only forwards the ids unchanged.
        /// </summary>
        public static async Task CheckSOStudentAccess(IEnumerable<long> ids, int requestorId)
        {
            await SO_StudentIBelong(ids, requestorId);
        }

        public static async Task CheckSOLineAccess(long itemId, int requestorId)
        {
            await CheckSOLineAccess(new[] { itemId }, requestorId);
        }

        public static async Task CheckSOLineAccess(IEnumerable<long> ids, int requestorId)
        {
            await VerifyGetSoLinePermission(ids, requestorId);
        }

        public static async Task CheckSOOptionAccess(long itemId, int requestorId)
        {
            await CheckSOOptionAccess(new[] { itemId }, requestorId);
        }

        public static async Task CheckSOOptionAccess(IEnumerable<long> ids, int requestorId)
        {
            await ValidateSecuritySOOption(ids, requestorId);
        }

        public static async Task CheckSOConstraintAccess(long itemId, int requestorId)
        {
            await CheckSOConstraintAccess(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// Forwards to CheckSO_ConstraintsPermission, which holds the actual constraint rule.
        /// </summary>
        public static async Task CheckSOConstraintAccess(IEnumerable<long> ids, int requestorId)
        {
            await CheckSO_ConstraintsPermission(ids, requestorId);
        }
        public static async Task CheckWPFileAccess(int fileId, int requestorId)
        {
            await CheckWPFileAccess(new[] { fileId }, requestorId);
        }

        /// <summary>
        /// Grants a WP file id only when it appears in the list returned by
        /// GetWPScopePermittedFiles for the requestor. Ids that are absent from that list are
        /// refused, whether or not a file with that id exists.
        /// </summary>
        public static async Task CheckWPFileAccess(IEnumerable<int> ids, int requestorId)
        {
            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

            // The admin lookup runs before the emptiness test, so it happens even when ids is
            // empty.
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                // The permitted ids come back as a list, and each requested id is looked up in it
                // with Except.
                List<int> accessableIds = await AuthenticationData.GetWPScopePermittedFiles(requestorId);
                // Except yields the distinct requested ids missing from the permitted list. For
                // ids {5, 6, 6} with permitted {5}, Except gives {6}, so the call throws.
                if (ids.Except(accessableIds).Any())
                {
                    // The message repeats the Except, so it names only the refused ids, each once.
                    throw new UnauthorizedAccessException($"You do not have access to WPFile {ArrayToString(ids.Except(accessableIds))}");
                }
            }
        }

        public static async Task CheckWPSubjectAccess(long itemId, int requestorId)
        {
            await CheckWPSubjectAccess(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// Keeps only requested subjects whose WP_FileID is among the requestor's permitted files.
        /// Every id that does not survive the filter is then refused.
        /// </summary>
        public static async Task CheckWPSubjectAccess(IEnumerable<long> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                List<int> permittedFileIds = await AuthenticationData.GetWPScopePermittedFiles(requestorId);
                // The filter runs in the database, with both in-memory lists sent as Contains
                // tests. For ids {10, 11}, where subject 10 lies in a permitted file and 11 has no
                // row, accessableIds is {10}.
                List<long> accessableIds = await db.WP_Subjects.Where(a => ids.Contains(a.ID) && permittedFileIds.Contains(a.WP_FileID)).Select(a => a.ID).ToListAsync();
                // Unlike the SO checks, an id with no matching row is refused here. In the example
                // above, 11 ends up in the exception message.
                if (ids.Except(accessableIds).Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to WPSubject {ArrayToString(ids.Except(accessableIds))}");
                }
            }
        }

        public static async Task CheckWPClassAccess(long itemId, int requestorId)
        {
            await CheckWPClassAccess(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// Same permitted-file filter, applied to WP_Classes through each class's WP_FileID.
        /// </summary>
        public static async Task CheckWPClassAccess(IEnumerable<long> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                List<int> permittedFileIds = await AuthenticationData.GetWPScopePermittedFiles(requestorId);
                List<long> accessableIds = await db.WP_Classes.Where(a => ids.Contains(a.ID) && permittedFileIds.Contains(a.WP_FileID)).Select(a => a.ID).ToListAsync();
                if (ids.Except(accessableIds).Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to WPClass {ArrayToString(ids.Except(accessableIds))}");
                }
            }
        }

        public static async Task CheckWPLineAccess(long itemId, int requestorId)
        {
            await CheckWPLineAccess(new[] { itemId }, requestorId);
        }

        public static async Task CheckWPLineAccess(IEnumerable<long> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                List<int> permittedFileIds = await AuthenticationData.GetWPScopePermittedFiles(requestorId);
                // Lines are kept only when their own WP_FileID is permitted, with no lookup
                // through a parent record.
                List<long> accessableIds = await db.WP_Lines.Where(a => ids.Contains(a.ID) && permittedFileIds.Contains(a.WP_FileID)).Select(a => a.ID).ToListAsync();
                if (ids.Except(accessableIds).Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to WPLine {ArrayToString(ids.Except(accessableIds))}");
                }
            }
        }


        public static async Task CheckWPConstraintAccess(long itemId, int requestorId)
        {
            await CheckWPConstraintAccess(new[] { itemId }, requestorId);
        }

        public static async Task CheckWPConstraintAccess(IEnumerable<long> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                List<int> permittedFileIds = await AuthenticationData.GetWPScopePermittedFiles(requestorId);
                // Each constraint is judged by its own WP_FileID. Every requested id not returned
                // by this query counts as refused.
                List<long> accessableIds = await db.WP_Constraints.Where(a => ids.Contains(a.ID) && permittedFileIds.Contains(a.WP_FileID)).Select(a => a.ID).ToListAsync();
                if (ids.Except(accessableIds).Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to WPConstraint {ArrayToString(ids.Except(accessableIds))}");
                }
            }
        }

        public static async Task CheckWPStudentAccess(long itemId, int requestorId)
        {
            await CheckWPStudentAccess(new[] { itemId }, requestorId);
        }

        public static async Task CheckWPStudentAccess(IEnumerable<long> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                List<int> permittedFileIds = await AuthenticationData.GetWPScopePermittedFiles(requestorId);
                // Students follow the same rule. Duplicate requested ids collapse to one entry in
                // the refusal message, because Except returns distinct values.
                List<long> accessableIds = await db.WP_Students.Where(a => ids.Contains(a.ID) && permittedFileIds.Contains(a.WP_FileID)).Select(a => a.ID).ToListAsync();
                if (ids.Except(accessableIds).Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to WPStudent {ArrayToString(ids.Except(accessableIds))}");
                }
            }
        }

        public static async Task CheckWPGroupAccess(long itemId, int requestorId)
        {
            await CheckWPGroupAccess(new[] { itemId }, requestorId);
        }

        public static async Task CheckWPGroupAccess(IEnumerable<long> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                List<int> permittedFileIds = await AuthenticationData.GetWPScopePermittedFiles(requestorId);
                // Groups are filtered on WP_FileID against the permitted file list fetched just
                // above.
                List<long> accessableIds = await db.WP_Groups.Where(a => ids.Contains(a.ID) && permittedFileIds.Contains(a.WP_FileID)).Select(a => a.ID).ToListAsync();
                if (ids.Except(accessableIds).Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to WPGroup {ArrayToString(ids.Except(accessableIds))}");
                }
            }
        }

        public static async Task CheckWPReceiptAccess(long itemId, int requestorId)
        {
            await CheckWPReceiptAccess(new[] { itemId }, requestorId);
        }

        public static async Task CheckWPReceiptAccess(IEnumerable<long> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                List<int> permittedFileIds = await AuthenticationData.GetWPScopePermittedFiles(requestorId);
                // Receipts pass only when the filtered query returns their id.
                List<long> accessableIds = await db.WP_Receipts.Where(a => ids.Contains(a.ID) && permittedFileIds.Contains(a.WP_FileID)).Select(a => a.ID).ToListAsync();
                if (ids.Except(accessableIds).Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to WPReceipt {ArrayToString(ids.Except(accessableIds))}");
                }
            }
        }

        public static async Task CheckWPRuleAccess(long itemId, int requestorId)
        {
            await CheckWPRuleAccess(new[] { itemId }, requestorId);
        }

        public static async Task CheckWPRuleAccess(IEnumerable<long> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                List<int> permittedFileIds = await AuthenticationData.GetWPScopePermittedFiles(requestorId);
                // Rules use the same permitted-file filter. Ids that are missing or sit in another
                // file are both refused.
                List<long> accessableIds = await db.WP_Rules.Where(a => ids.Contains(a.ID) && permittedFileIds.Contains(a.WP_FileID)).Select(a => a.ID).ToListAsync();
                if (ids.Except(accessableIds).Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to WPRule {ArrayToString(ids.Except(accessableIds))}");
                }
            }
        }

        public static async Task CheckWPStreamAccess(long itemId, int requestorId)
        {
            await CheckWPStreamAccess(new[] { itemId }, requestorId);
        }

        public static async Task CheckWPStreamAccess(IEnumerable<long> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                List<int> permittedFileIds = await AuthenticationData.GetWPScopePermittedFiles(requestorId);
                // Streams are the last record kind checked through the WP file list, with the same
                // Except comparison that follows.
                List<long> accessableIds = await db.WP_Streams.Where(a => ids.Contains(a.ID) && permittedFileIds.Contains(a.WP_FileID)).Select(a => a.ID).ToListAsync();
                if (ids.Except(accessableIds).Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to WPStream {ArrayToString(ids.Except(accessableIds))}");
                }
            }
        }

        public static async Task CheckCMFileAccess(int itemId, int requestorId)
        {
            await CheckCMFileAccess(new[] { itemId }, requestorId);
        }

        public static async Task CheckCMFileAccess(IEnumerable<int> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

                //Check the remaining ids
                if (ids.Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to CMFile {ArrayToString(ids)}");
                }
            }
        }

        /// <summary>
        /// Decides whether the holder of an authentication token may change a named setting. The
        /// decision uses the setting's area and scope stored in NVPAccessLevels, and any refusal is
        /// thrown as IncorrectAccessException.
        /// </summary>
        public static async Task CheckSettingWriteAccess(string settingName, Guid? authenticationToken = null)
        {
            // A null token returns at once, so no setting lookup or permission check takes place
            // on that path.
            if (authenticationToken == null)
            {
                return;
            }

            NVPAccessLevel settingConfig;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // FirstOrDefault takes the first row with that name, or null. The context is
                // disposed before the permission calls below.
                settingConfig = db.NVPAccessLevels.Where(a => a.Name == settingName).FirstOrDefault();
            }

            // A setting name with no NVPAccessLevels row returns without a refusal.
            if (settingConfig == null)
            {
                return;
            }

            // A row with area Permission.Unknown and scope 0 marks a setting that no user may
            // change, whatever permissions they hold.
            if (settingConfig.Area == (int)Permission.Unknown && settingConfig.Scope == 0)
            {
                throw new IncorrectAccessException($"This is an public setting and cannot be modified by users");
            }

            // The stored integers are cast to AccessScope and Permission, so the database values
            // must follow those enum numberings.
            AccessLevel access = await AuthenticationData.CheckUserPermission(authenticationToken.Value, (AccessScope)settingConfig.Scope, (Permission)settingConfig.Area);
            // Only WriteAccess and ReadWriteAccess pass. Any other level returned, read-only
            // included, is refused.
            if (access != AccessLevel.WriteAccess && access != AccessLevel.ReadWriteAccess)
            {
                throw new IncorrectAccessException($"{Enum.GetName(typeof(AccessScope), settingConfig.Scope)}  write permissions to {Enum.GetName(typeof(Permission), settingConfig.Area).ToLower()} data are required to change this setting");
            }

            // School-area settings at Admin scope add a further requirement beyond write access:
            // the session must pass CheckSessionAge with these arguments, otherwise the user has
            // to sign in again.
            if (settingConfig.Area == (int)Permission.School && settingConfig.Scope == (int)AccessScope.Admin && (authenticationToken == null || !(await AuthenticationData.CheckSessionAge(authenticationToken.Value, null, 0))))
            {
                throw new IncorrectAccessException($"Settings requiring {Enum.GetName(typeof(AccessScope), settingConfig.Scope).ToLower()} write permissions to {Enum.GetName(typeof(Permission), settingConfig.Area).ToLower()} data require re-authentication to update");
            }
        }


        public static async Task CheckOrganisationUnitAccess(int organisationUnitId, int requestorId)
        {
            await CheckOrganisationUnitAccess(new[] { organisationUnitId }, requestorId);
        }

        public static async Task CheckOrganisationUnitAccess(IEnumerable<int> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

                //Check the remaining ids
                if (ids.Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to OrganisationUnit {ArrayToString(ids)}");
                }
            }
        }

        public static async Task CheckProductSubscriptionAccess(int id, int requestorId)
        {
            await CheckProductSubscriptionAccess(new[] { id }, requestorId);
        }

        public static async Task CheckProductSubscriptionAccess(IEnumerable<int> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

                //Check the remaining ids
                if (ids.Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to ProductSubscription {ArrayToString(ids)}");
                }
            }
        }

        public static async Task CheckTTFieldAccess(long itemId, int requestorId)
        {
            await CheckTTFieldAccess(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// A field is granted when the school of its parent TT_File is among the requestor's
        /// schools.
        /// </summary>
        public static async Task CheckTTFieldAccess(IEnumerable<long> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                var schoolIds = RequestorSchoolIDs(db, requestorId);
                // Requested ids with no TT_Fields row are not returned here, so the Except below
                // refuses them too.
                List<long> accessibleIds = await db.TT_Fields.Where(a => ids.Contains(a.ID) && schoolIds.Contains(a.TT_File.SchoolID)).Select(a => a.ID).ToListAsync();


                // Check that the provided values do not contain any that are not allowed
                if (ids.Except(accessibleIds).Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to TTField {ArrayToString(ids.Except(accessibleIds))}");
                }
            }
        }

        public static async Task CheckMessageAccess(Guid messageId, int requestorId)
        {
            await CheckMessageAccess(new[] { messageId }, requestorId);
        }

        public static async Task CheckMessageAccess(IEnumerable<Guid> ids, int requestorId)
        {
            bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin && ids.Any())
            {
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

                //Check the remaining ids
                if (ids.Any())
                {
                    throw new UnauthorizedAccessException($"You do not have access to messages {ArrayToString(ids)}");
                }
            }
        }

        public static async Task CheckEmailAccess(Guid emailId, int requestorId)
        {
            await CheckEmailAccess(new[] { emailId }, requestorId);
        }

        /// <summary>
        /// Grants email ids only when the message exists in Messaging_Messages and its SchoolID is
        /// among the schools attached to the requestor's user record.
        /// </summary>
        public static async Task CheckEmailAccess(IEnumerable<Guid> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                // The empty default stays if the user has no row or no schools. Contains then
                // matches nothing and every id is refused.
                long[] schoolIds = Array.Empty<long>();
                using (AuthContext ctx = await AuthContext.GetContext(false))
                {
                    // need to do this via the live db to prevent permissions issues where someone only has view permissions to a library school.
                    schoolIds = await ctx.Users.Include(a => a.Schools).Where(a => a.UserID == requestorId).SelectMany(a => a.Schools.Select(b => b.SchoolID)).ToArrayAsync();
                }

                // Messages are read over the Messaging connection, while the school ids above come
                // from the authentication context.
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging, false, false))
                {
                    List<Guid> accessibleIds = await db.Messaging_Messages.Where(a => ids.Contains(a.Id) && schoolIds.Contains(a.SchoolID)).Select(a => a.Id).ToListAsync();
                    // Missing ids and ids from other schools are both refused. The message lists
                    // them distinct, as Except returns them.
                    if (ids.Except(accessibleIds).Any())
                    {
                        throw new UnauthorizedAccessException($"You do not have access to the emails {ArrayToString(ids.Except(accessibleIds))}");
                    }
                }
            }
        }
    

        /// <summary>
        /// Returns normally when access is allowed, otherwise throws UnauthorizedAccessException
        /// listing every requested ID.
        /// </summary>
        public static async Task CheckHasAccessToSOViews(int requestorId, IEnumerable<long> ids)
        {
            // An empty list returns without the admin lookup or any query.
            if(ids.Any())
            {
                // This lookup happens only after the emptiness test, unlike the WP checks, which
                // ask for admin first.
                bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin)
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Looks for any requested view whose file's school is not among the
                        // requestor's schools, found through SchoolPeople and Users. A single such
                        // record denies the whole request. IDs with no matching row are never
                        // found, so they never cause a refusal.
                        bool exist =
                            await db.SO_Views.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                        .Where(v => v.v.UserID == requestorId)
                                        .Select(u => u.u.SchoolID)
                                    .Contains(p.SO_File.SchoolID)).AnyAsync();

                        if (exist)
                        {
                            // The message lists every requested id, not only the views that caused
                            // the refusal.
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the SO Subject {0}", DataAccessSecurity.ArrayToString(ids)));
                        }

                    }
                }

            }
           
        }
    }
}
