using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Authentication;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Messaging;
using static SelteRia.Messaging.Types;
using SelteRia.Model;
using ZenvaFen;
using ZenvaFen.Security;
using ZenvaFen.Settings;
using User = SelteRia.DBData.Authentication.Model.User;

namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {
        /// <summary>
        /// Resolves the widest scope that grants the requested level. It checks the admin masks
        /// (School scope) first, then the multi masks (Multiple), then the single masks
        /// (Individual), and the first match wins. A Read_Write request needs both the read and the
        /// write bit in the same tier and never falls back to read-only or write-only. When nothing
        /// matches, None is returned for both level and scope.
        /// </summary>
        private static Access GetEffectiveAccess(DBData.Primary.Model.UserSession session, Security.AccessLevel level, Security.Permission permission)
        {
            if (level == Security.AccessLevel.ReadWriteAccess)
            {
                // The bit number is the permission's enum value, so permission 3 tests mask 2^3 =
                // 8. Any nonzero result of the AND counts as granted.
                if ((session.ReadAdminPermissions & (long)Math.Pow(2, (int)permission)) > 0 &&
                    (session.WriteAdminPermissions & (long)Math.Pow(2, (int)permission)) > 0)
                {
                    return new Access()
                    {
                        AccessLevel = Security.AccessLevel.ReadWriteAccess,
                        AccessScope = Security.AccessScope.Admin
                    };
                }
            }

            if (level == Security.AccessLevel.ReadAccess)
            {
                if ((session.ReadAdminPermissions & (long)Math.Pow(2, (int)permission)) > 0)
                {
                    return new Access()
                    {
                        AccessLevel = Security.AccessLevel.ReadAccess,
                        AccessScope = Security.AccessScope.Admin
                    };
                }
            }

            if (level == Security.AccessLevel.WriteAccess)
            {
                if ((session.WriteAdminPermissions & (long)Math.Pow(2, (int)permission)) > 0)
                {
                    return new Access()
                    {
                        AccessLevel = Security.AccessLevel.WriteAccess,
                        AccessScope = Security.AccessScope.Admin
                    };
                }
            }

            if (level == Security.AccessLevel.ReadWriteAccess)
            {
                if ((session.ReadMultiPermissions & (long)Math.Pow(2, (int)permission)) > 0 &&
                    (session.WriteMultiPermissions & (long)Math.Pow(2, (int)permission)) > 0)
                {
                    return new Access()
                    {
                        AccessLevel = Security.AccessLevel.ReadWriteAccess,
                        AccessScope = Security.AccessScope.Multi
                    };
                }
            }

            if (level == Security.AccessLevel.ReadAccess)
            {
                if ((session.ReadMultiPermissions & (long)Math.Pow(2, (int)permission)) > 0)
                {
                    return new Access()
                    {
                        AccessLevel = Security.AccessLevel.ReadAccess,
                        AccessScope = Security.AccessScope.Multi
                    };
                }
            }

            if (level == Security.AccessLevel.WriteAccess)
            {
                if ((session.WriteMultiPermissions & (long)Math.Pow(2, (int)permission)) > 0)
                {
                    return new Access()
                    {
                        AccessLevel = Security.AccessLevel.WriteAccess,
                        AccessScope = Security.AccessScope.Multi
                    };
                }
            }

            if (level == Security.AccessLevel.ReadWriteAccess)
            {
                if ((session.ReadSinglePermissions & (long)Math.Pow(2, (int)permission)) > 0 &&
                    (session.WriteSinglePermissions & (long)Math.Pow(2, (int)permission)) > 0)
                {
                    return new Access()
                    {
                        AccessLevel = Security.AccessLevel.ReadWriteAccess,
                        AccessScope = Security.AccessScope.Single
                    };
                }
            }


            if (level == Security.AccessLevel.ReadAccess)
            {
                if ((session.ReadSinglePermissions & (long)Math.Pow(2, (int)permission)) > 0)
                {
                    return new Access()
                    {
                        AccessLevel = Security.AccessLevel.ReadAccess,
                        AccessScope = Security.AccessScope.Single
                    };
                }
            }

            if (level == Security.AccessLevel.WriteAccess)
            {
                if ((session.WriteSinglePermissions & (long)Math.Pow(2, (int)permission)) > 0)
                {
                    return new Access()
                    {
                        AccessLevel = Security.AccessLevel.WriteAccess,
                        AccessScope = Security.AccessScope.Single
                    };
                }
            }

            return new Access()
            {
                AccessLevel = Security.AccessLevel.NoAccess,
                AccessScope = Security.AccessScope.None
            };
        }

        public static async Task InitialiseUserTimeoutData(long userId)
        {
            using (AuthContext ctx = await AuthContext.GetContext(false))
            {
                var user = await ctx.Users.FirstOrDefaultAsync(a => a.UserID == userId);
                if (user != null)
                    await InitialiseUserTimeoutData(user, ctx);
            }
        }
        /// <summary>
        /// Clears the failure counter, the timeout and the lock together and saves. TimeoutApplied
        /// goes back to null, so the next timeout restarts at the initial length.
        /// </summary>
        private static async Task InitialiseUserTimeoutData(User user, AuthContext ctx)
        {
            user.FailAttempts = 0;
            user.TimeoutApplied = default;
            user.Timeout = default;
            user.Locked = false;

            await ctx.SaveChangesAsync();
        }

        /// <summary>
        /// Returns true only while a timeout is still in the future. An expired timeout is cleared
        /// and saved, but TimeoutApplied is kept, so the next timeout doubles from the last length.
        /// </summary>
        private static async Task<bool> TestTimeout(User dbUser, AuthContext ctx)
        {
            if (dbUser.Timeout.HasValue)
            {
                if (dbUser.Timeout.Value <= DateTime.UtcNow)
                {
                    dbUser.Timeout = null;
                    await ctx.SaveChangesAsync();

                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The attempt is counted and saved before the threshold check, so the failure persists
        /// even if locking or the e-mail fails afterwards. With the defaults (5 attempts, 5 timeout
        /// rounds, 0.5 minutes) the lock threshold is 2^5 × 0.5 = 16 minutes. Timeouts run 0.5, 1,
        /// 2, 4, 8 and 16 minutes, each after another five failures, and five failures after the
        /// 16-minute timeout lock the account.
        /// </summary>
        private static async Task<AuthenticationResponse.ResponseType> ProcessInvalidLoginAtttempts(User dbUser, AuthContext db, AuthenticationResponse.ResponseType type)
        {
            dbUser.FailAttempts++;
            await db.SaveChangesAsync();

            int failLoginAttempts = Settings.GetSetting("FailLoginAttempts", 5);
            int timeoutAttempts = Settings.GetSetting("TimeoutAttempts", 5);
            double initialTimeout = Settings.GetSetting("InitialLoginFailTimeout", 0.5);

            if (dbUser.FailAttempts >= failLoginAttempts)
            {
                // Check lock attempt
                if (dbUser.TimeoutApplied >= (Math.Pow(2, timeoutAttempts) * initialTimeout))
                {
                    // Lock account
                    await LockUser(dbUser, db);
                    return AuthenticationResponse.ResponseType.Locked;
                }
                else
                {
                    await TimeoutUser(dbUser, initialTimeout, db);
                    return AuthenticationResponse.ResponseType.Timeout;
                }
            }

            // Below the threshold, the response type passed in by the caller is returned
            // unchanged.
            return type;
        }

        /// <summary>
        /// Clears the lock and the timeouts but leaves FailAttempts unchanged.
        /// </summary>
        public static async Task ResetUserStatus(int userId)
        {
            using (AuthContext ctx = await AuthContext.GetContext(false))
            {
                var dbUser = await ctx.Users.FirstOrDefaultAsync(a => a.UserID == userId);
                if (dbUser != null)
                {
                    dbUser.Locked = false;
                    dbUser.Timeout = null;
                    dbUser.TimeoutApplied = null;
                    await ctx.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Sets the lock directly, without creating a recovery token or sending the unlock e-mail
        /// that LockUser sends.
        /// </summary>
        public static async Task LockUserStatus(int userId)
        {
            using (AuthContext ctx = await AuthContext.GetContext(false))
            {
                var dbUser = await ctx.Users.FirstOrDefaultAsync(a => a.UserID == userId);
                if (dbUser != null)
                {
                    dbUser.Locked = true;
                    dbUser.Timeout = null;
                    dbUser.TimeoutApplied = null;
                    await ctx.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// The lock is saved before the token is created and the e-mail is sent, so a failure in
        /// either still leaves the account locked.
        /// </summary>
        private static async Task LockUser(User dbUser, AuthContext db)
        {
            dbUser.Locked = true;
            await db.SaveChangesAsync();

            var retrievalToken = await UserData.CreateUserRecoveryToken((int)dbUser.UserID);
            await SendEmailToUnlockUser(dbUser, retrievalToken);
        }

        /// <summary>
        /// Doubles the previous length, or starts at initialTimeout when none has been applied; for
        /// example 2 becomes 4 minutes. FailAttempts is reset to 0, so a full set of failures is
        /// needed before the next step.
        /// </summary>
        private static async Task TimeoutUser(User dbUser, double initialTimeout, AuthContext db)
        {
            dbUser.TimeoutApplied = (float?)(dbUser.TimeoutApplied.HasValue ? dbUser.TimeoutApplied.Value * 2 : initialTimeout);
            dbUser.Timeout = ZenvaFen.DatesAndTimes.Now.AddMinutes((double)dbUser.TimeoutApplied.Value);
            dbUser.FailAttempts = 0;
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Does nothing for users without an e-mail address. First() throws if no RecoveryEmail
        /// template is returned.
        /// </summary>
        private static async Task SendEmailToUnlockUser(User user, Guid retrievalToken)
        {
            if (!string.IsNullOrEmpty(user.EmailAddress))
            {
                MessageTemplate template = (await Messaging.Messaging.GetSystemMessageTemplates("RecoveryEmail", 1)).First();

                // The link is the configured authentication path, then "/Recover/", then the token
                // in upper case.
                string path = Settings.GetSetting("TDS_AuthenticationPath", "") + "/Recover/" + retrievalToken.ToString().ToUpper();

                var message = new Message()
                {
                    Sender = 1,
                    SchoolID = 1,
                    ClientSystemID = 1,
                    Title = template.Subject,
                    Content = template.Body.Replace("[RecoveryLink]", path),
                    Distribution = new List<DistributionType>() { DistributionType.Email },
                    Recipients = new List<MessageRecipient>(){
                        new MessageRecipient()
                        {
                            RecipientType = RecipientType.User,
                            CustomTarget = user.EmailAddress,
                            RecipientID = (int)user.UserID
                        }}
                };
                // Template attachments are copied with fresh IDs and marked as embedded.
                message.Attachments = new List<MessageAttachment>();
                foreach (MessageTemplateAttachment attachment in template.Attachments)
                {
                    message.Attachments.Add(new MessageAttachment()
                    {
                        Id = Guid.NewGuid(),
                        Mime = attachment.Mime,
                        Title = attachment.Name,
                        Content = attachment.Data,
                        Embedded = true
                    });
                }

                await message.Store();
            }

        }

        public void Dispose()
        {
        }

        /// <summary>
        /// When the requestor has no organisation permissions, every user of the school is listed.
        /// Otherwise only rows matched through the requestor's organisation units or accessible
        /// organisations are kept.
        /// </summary>
        public static async Task<IEnumerable<ActivitySummaryEntry>> GetActivitySummary(int schoolId, int requestorId)
        {
            //Build list of users
            var db = new TDSContext();
            var outcome = new List<ActivitySummaryEntry>();
            var userSet = await db.OrganisationPermissions.Where(a => a.UserID == requestorId).Select(a => a.OrganisationUnitID).ToArrayAsync();

            // Check for no admin area permissions -- assume all users can be seen
            if (userSet.Length == 0)
            {
                // Assume all students
                //Check for organisation view permisions
                var orgViewTasks = new List<Task<StoredProcedures.CORE_OrganisationWithUserSummaryResult[]>>();

                // Both summary queries are started before either is awaited. Results from the true
                // query are appended before those from the false one.
                orgViewTasks.Add(db.StoredProcedures.CORE_OrganisationWithUserSummary(schoolId, true));
                orgViewTasks.Add(db.StoredProcedures.CORE_OrganisationWithUserSummary(schoolId, false));

                //Parallelise the query
                var processTasks = new List<Task<IEnumerable<ActivitySummaryEntry>>>();
                // For each user detail record found genereate outcome
                foreach (var orgView in orgViewTasks)
                {
                    //Initial outcome using individuals with no organisation
                    processTasks.Add(Task.Run(async () =>
                    {
                        var results = await orgView;
                        var locOutcome = new List<ActivitySummaryEntry>();

                        foreach (var summaryRecord in results)
                        {
                            var record = new ActivitySummaryEntry();
                            record.UserID = summaryRecord.UserID;
                            record.Name = summaryRecord.Name;
                            record.OrganisationID = summaryRecord.OrganisationID;
                            record.Organisation = summaryRecord.Organisation;
                            record.Login = summaryRecord.Login;
                            record.IsStudent = summaryRecord.IsStudent;

                            // Missing values become 0. Math.Round uses banker's rounding by
                            // default, so 2.5 becomes 2 and 3.5 becomes 4.
                            record.AverageLogins = summaryRecord.AverageLogins.HasValue ? (int)Math.Round(summaryRecord.AverageLogins.Value, 0) : 0;
                            record.AverageTestsCompleted = summaryRecord.AverageTestsCompleted.HasValue ? (int)Math.Round(summaryRecord.AverageTestsCompleted.Value, 0) : 0;
                            record.AverageTestsStarted = summaryRecord.AverageTestsStarted.HasValue ? (int)Math.Round(summaryRecord.AverageTestsStarted.Value, 0) : 0;
                            record.AverageTimeSpent = summaryRecord.AverageTimeSpent.HasValue ? (int)Math.Round(summaryRecord.AverageTimeSpent.Value, 0) : 0;

                            record.TotalLogins = summaryRecord.TotalLogins.HasValue ? (int)Math.Round(summaryRecord.TotalLogins.Value, 0) : 0;
                            record.TotalTestsCompleted = summaryRecord.TotalTestsCompleted.HasValue ? (int)Math.Round(summaryRecord.TotalTestsCompleted.Value, 0) : 0;
                            record.TotalTestsStarted = summaryRecord.TotalTestsStarted.HasValue ? (int)Math.Round(summaryRecord.TotalTestsStarted.Value, 0) : 0;
                            record.TotalTimeSpent = summaryRecord.TotalTimeSpent.HasValue ? (int)Math.Round(summaryRecord.TotalTimeSpent.Value, 0) : 0;
                            locOutcome.Add(record);
                        }

                        return locOutcome;
                    }));
                }

                // Everything is awaited first, so reading Result below does not block.
                await Task.WhenAll(processTasks);

                foreach (var task in processTasks)
                {
                    outcome.AddRange(task.Result);
                }
            }
            else
            {
                //Obtain list of orgs the requestor has onetime permission for
                var orgSet = (await db.StoredProcedures.CORE_UserOrganisationAccess(schoolId, requestorId, true)).Select(a => a.ID);

                // orgSet is a deferred projection over rows already fetched, and it is
                // re-enumerated on each Contains call.
                var results = (await db.StoredProcedures.CORE_OrganisationWithUserSummary(schoolId, true, null)).Where(a => userSet.Contains(a.OrganisationID) || orgSet.Contains(a.OrganisationID)).ToList();
                results.AddRange((await db.StoredProcedures.CORE_OrganisationWithUserSummary(schoolId, false, null)).Where(a => userSet.Contains(a.UserID) || orgSet.Contains(a.OrganisationID)));

                outcome.AddRange(results.Select(a => new ActivitySummaryEntry()
                {
                    UserID = a.UserID,
                    Name = a.Name,
                    OrganisationID = a.OrganisationID,
                    Organisation = a.Organisation,
                    Login = a.Login,
                    IsStudent = a.IsStudent,
                    AverageLogins = a.AverageLogins.HasValue ? (int)Math.Round(a.AverageLogins.Value, 0) : 0,
                    AverageTestsCompleted = a.AverageTestsCompleted.HasValue ? (int)Math.Round(a.AverageTestsCompleted.Value, 0) : 0,
                    AverageTestsStarted = a.AverageTestsStarted.HasValue ? (int)Math.Round(a.AverageTestsStarted.Value, 0) : 0,
                    AverageTimeSpent = a.AverageTimeSpent.HasValue ? (int)Math.Round(a.AverageTimeSpent.Value, 0) : 0,
                    TotalLogins = a.TotalLogins.HasValue ? (int)Math.Round(a.TotalLogins.Value, 0) : 0,
                    TotalTestsCompleted = a.TotalTestsCompleted.HasValue ? (int)Math.Round(a.TotalTestsCompleted.Value, 0) : 0,
                    TotalTestsStarted = a.TotalTestsStarted.HasValue ? (int)Math.Round(a.TotalTestsStarted.Value, 0) : 0,
                    TotalTimeSpent = a.TotalTimeSpent.HasValue ? (int)Math.Round(a.TotalTimeSpent.Value, 0) : 0,
                }));
            }


            return outcome;
        }

        /// <summary>
        /// Throws "No access" when no schools come back for the requestor. Otherwise both summary
        /// sets are fetched for each school and concatenated in school order, true results before
        /// false ones within each school.
        /// </summary>
        public static async Task<IEnumerable<ActivitySummaryEntry>> GetActivitySummary_Admin(int requestorId)
        {
            //Build list of users
            var db = new TDSContext();
            var outcome = new List<ActivitySummaryEntry>();
            var schoolSet = await db.StoredProcedures.CORE_GetAdminStatistics(requestorId);

            // Check for no admin area permissions -- assume all users can be seen
            if (schoolSet.Count() != 0)
            {
                // Assume all students
                //Check for organisation view permisions
                var orgViewTasks = new List<Task<StoredProcedures.CORE_OrganisationWithUserSummaryResult[]>>();

                foreach (var school in schoolSet)
                {
                    orgViewTasks.Add(db.StoredProcedures.CORE_OrganisationWithUserSummary(school.ID, true));
                    orgViewTasks.Add(db.StoredProcedures.CORE_OrganisationWithUserSummary(school.ID, false));
                }

                //Parallelise the query
                var processTasks = new List<Task<IEnumerable<ActivitySummaryEntry>>>();
                // For each user detail record found genereate outcome
                foreach (var orgView in orgViewTasks)
                {
                    //Initial outcome using individuals with no organisation
                    processTasks.Add(Task.Run(async () =>
                    {
                        var results = await orgView;
                        var locOutcome = new List<ActivitySummaryEntry>();

                        foreach (var summaryRecord in results)
                        {
                            var record = new ActivitySummaryEntry();
                            record.UserID = summaryRecord.UserID;
                            record.Name = summaryRecord.Name;
                            record.OrganisationID = summaryRecord.OrganisationID;
                            record.Organisation = summaryRecord.Organisation;
                            record.Login = summaryRecord.Login;
                            record.IsStudent = summaryRecord.IsStudent;

                            record.AverageLogins = summaryRecord.AverageLogins.HasValue ? (int)Math.Round(summaryRecord.AverageLogins.Value, 0) : 0;
                            record.AverageTestsCompleted = summaryRecord.AverageTestsCompleted.HasValue ? (int)Math.Round(summaryRecord.AverageTestsCompleted.Value, 0) : 0;
                            record.AverageTestsStarted = summaryRecord.AverageTestsStarted.HasValue ? (int)Math.Round(summaryRecord.AverageTestsStarted.Value, 0) : 0;
                            record.AverageTimeSpent = summaryRecord.AverageTimeSpent.HasValue ? (int)Math.Round(summaryRecord.AverageTimeSpent.Value, 0) : 0;

                            record.TotalLogins = summaryRecord.TotalLogins.HasValue ? (int)Math.Round(summaryRecord.TotalLogins.Value, 0) : 0;
                            record.TotalTestsCompleted = summaryRecord.TotalTestsCompleted.HasValue ? (int)Math.Round(summaryRecord.TotalTestsCompleted.Value, 0) : 0;
                            record.TotalTestsStarted = summaryRecord.TotalTestsStarted.HasValue ? (int)Math.Round(summaryRecord.TotalTestsStarted.Value, 0) : 0;
                            record.TotalTimeSpent = summaryRecord.TotalTimeSpent.HasValue ? (int)Math.Round(summaryRecord.TotalTimeSpent.Value, 0) : 0;
                            locOutcome.Add(record);
                        }

                        return locOutcome;
                    }));
                }

                await Task.WhenAll(processTasks);

                foreach (var task in processTasks)
                {
                    outcome.AddRange(task.Result);
                }
            }
            else
            {
                throw new Exception("No access");
            }

            return outcome;
        }

        /// <summary>
        /// Counts cover users in organisations the requestor can administer. Summaries whose UserID
        /// is the requestor are dropped before their users are flattened. Duplicate user IDs are
        /// not removed before joining.
        /// </summary>
        public static async Task<ActivitySummaryEntry_Aggregate> GetActivitySummary_Logins(int schoolId, int requestorId)
        {
            //Build list of users
            var db = new TDSContext();
            var outcome = new ActivitySummaryEntry_Aggregate() { ID = "ALL", Name = "All" };
            var organisationAccess = await AuthenticationData.GetUserHierarchyAccess(requestorId, Permission.General, Security.GeneralPermissions.UserAdministration);
            var organisationUsers = (await ActivitiesData.GetOrganisationSummaries(organisationAccess.OrganisationIDs(), false)).Where(a => a.UserID != requestorId).SelectMany(a => a.Users).Select(a => a.UserID);

            {
                // User IDs are passed as one comma-separated string. Each null count in the result
                // becomes 0, and the rest are rounded with banker's rounding.
                var results = await db.StoredProcedures.CORE_GetLoginSummaryMatrix(schoolId, string.Join(',', organisationUsers));

                // For each user detail record found genereate outcome
                outcome.Day1_4Logins = results.Day1_4Logins.HasValue ? (int)Math.Round(results.Day1_4Logins.Value, 0) : 0;
                outcome.Day2_4Logins = results.Day2_4Logins.HasValue ? (int)Math.Round(results.Day2_4Logins.Value, 0) : 0;
                outcome.Day3_4Logins = results.Day3_4Logins.HasValue ? (int)Math.Round(results.Day3_4Logins.Value, 0) : 0;

                outcome.Day1_24Logins = results.Day1_24Logins.HasValue ? (int)Math.Round(results.Day1_24Logins.Value, 0) : 0;
                outcome.Day2_24Logins = results.Day2_24Logins.HasValue ? (int)Math.Round(results.Day2_24Logins.Value, 0) : 0;
                outcome.Day3_24Logins = results.Day3_24Logins.HasValue ? (int)Math.Round(results.Day3_24Logins.Value, 0) : 0;

                outcome.Day1_1WLogins = results.Day1_1WLogins.HasValue ? (int)Math.Round(results.Day1_1WLogins.Value, 0) : 0;
                outcome.Day2_1WLogins = results.Day2_1WLogins.HasValue ? (int)Math.Round(results.Day2_1WLogins.Value, 0) : 0;
                outcome.Day3_1WLogins = results.Day3_1WLogins.HasValue ? (int)Math.Round(results.Day3_1WLogins.Value, 0) : 0;

                outcome.Day1_1MLogins = results.Day1_1MLogins.HasValue ? (int)Math.Round(results.Day1_1MLogins.Value, 0) : 0;
                outcome.Day2_1MLogins = results.Day2_1MLogins.HasValue ? (int)Math.Round(results.Day2_1MLogins.Value, 0) : 0;
                outcome.Day3_1MLogins = results.Day3_1MLogins.HasValue ? (int)Math.Round(results.Day3_1MLogins.Value, 0) : 0;

                outcome.Day1_3MLogins = results.Day1_3MLogins.HasValue ? (int)Math.Round(results.Day1_3MLogins.Value, 0) : 0;
                outcome.Day2_3MLogins = results.Day2_3MLogins.HasValue ? (int)Math.Round(results.Day2_3MLogins.Value, 0) : 0;
                outcome.Day3_3MLogins = results.Day3_3MLogins.HasValue ? (int)Math.Round(results.Day3_3MLogins.Value, 0) : 0;

                outcome.Day1_6MLogins = results.Day1_6MLogins.HasValue ? (int)Math.Round(results.Day1_6MLogins.Value, 0) : 0;
                outcome.Day2_6MLogins = results.Day2_6MLogins.HasValue ? (int)Math.Round(results.Day2_6MLogins.Value, 0) : 0;
                outcome.Day3_6MLogins = results.Day3_6MLogins.HasValue ? (int)Math.Round(results.Day3_6MLogins.Value, 0) : 0;

                outcome.Day1_1YLogins = results.Day1_1YLogins.HasValue ? (int)Math.Round(results.Day1_1YLogins.Value, 0) : 0;
                outcome.Day2_1YLogins = results.Day2_1YLogins.HasValue ? (int)Math.Round(results.Day2_1YLogins.Value, 0) : 0;
                outcome.Day3_1YLogins = results.Day3_1YLogins.HasValue ? (int)Math.Round(results.Day3_1YLogins.Value, 0) : 0;

                outcome.Day1_3YLogins = results.Day1_3YLogins.HasValue ? (int)Math.Round(results.Day1_3YLogins.Value, 0) : 0;
                outcome.Day2_3YLogins = results.Day2_3YLogins.HasValue ? (int)Math.Round(results.Day2_3YLogins.Value, 0) : 0;
                outcome.Day3_3YLogins = results.Day3_3YLogins.HasValue ? (int)Math.Round(results.Day3_3YLogins.Value, 0) : 0;

                outcome.Day1_5YLogins = results.Day1_5YLogins.HasValue ? (int)Math.Round(results.Day1_5YLogins.Value, 0) : 0;
                outcome.Day2_5YLogins = results.Day2_5YLogins.HasValue ? (int)Math.Round(results.Day2_5YLogins.Value, 0) : 0;
                outcome.Day3_5YLogins = results.Day3_5YLogins.HasValue ? (int)Math.Round(results.Day3_5YLogins.Value, 0) : 0;

            }

            return outcome;
        }
    }
}
