/*
 * Part of AuthenticationData that decides what a session may do, throttles and locks accounts
 * after failed sign-ins, and counts access log entries. GetEffectiveAccess reads per-permission
 * bits from a session's six read and write bitmasks and picks the widest scope that grants the
 * requested level. A failed sign-in goes through ProcessInvalidLoginAtttempts, which saves the
 * incremented failure count and then either calls TimeoutUser, which doubles the timeout each
 * time, or calls LockUser, which locks the account and mails a recovery link through
 * SendEmailToUnlockUser. TestTimeout clears an expired timeout. The summary methods run an access
 * check and then pass a log filter to a private method that groups the logs in memory.
 */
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
using AccessLog = SelteRia.DBData.Authentication.Model.AccessLog;

namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {
        /// <summary>
        /// The permission's bit is 2^permission, so permission 3 tests mask 8. Scopes are tried in
        /// the order Admin, Multi, Single, and the first scope that grants the requested level is
        /// returned. ReadWriteAccess needs both the read and the write bit in the same scope and
        /// never falls back to ReadAccess: with ReadAdmin=8, WriteAdmin=0 and nothing else set,
        /// ReadWriteAccess on permission 3 gives NoAccess.
        /// </summary>
        private static Access GetEffectiveAccess(DBData.Primary.Model.UserSession session, Security.AccessLevel level, Security.Permission permission)
        {
            if (level == Security.AccessLevel.ReadWriteAccess)
            {
                // Admin scope grants read-write only when the bit is set in both admin masks.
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

            // Reached only when admin scope did not grant the level, so a user with both admin and
            // multi bits is reported as Admin.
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

            // Single scope is checked last, so it is reported only when neither admin nor multi
            // grants the level.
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

            // No scope grants the requested level, or the level is none of the three handled
            // values.
            return new Access()
            {
                AccessLevel = Security.AccessLevel.NoAccess,
                AccessScope = Security.AccessScope.None
            };
        }

        /// <summary>
        /// Loads the user in its own context; an unknown id is ignored without error.
        /// </summary>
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
        /// Nullable fields set to default become null, so the next timeout starts again from the
        /// initial length rather than doubling.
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
        /// True while a timeout lies in the future. An expired timeout is cleared and saved so
        /// later checks return false at once. TimeoutApplied is kept, so the next timeout doubles
        /// it.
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
        /// The failure count is saved before the thresholds are read, so failures below the limit
        /// still persist. With the defaults (5, 5, 0.5 minutes) the lock threshold is 2^5 × 0.5 =
        /// 16. Each fifth failure times the user out for 0.5, 1, 2, 4, 8 and then 16 minutes. After
        /// that, TimeoutApplied is 16, which is at least 16, so the seventh batch of five failures
        /// locks the account. Below the limit, the caller's response type is returned unchanged.
        /// </summary>
        private static async Task<AuthenticationResponse.ResponseType> ProcessInvalidLoginAtttempts(User dbUser, AuthContext db, AuthenticationResponse.ResponseType type)
        {
            dbUser.FailAttempts++;
            await db.SaveChangesAsync();

            int failLoginAttempts = Settings.GetSetting("FailLoginAttempts", 5);
            int timeoutAttempts = Settings.GetSetting("TimeoutAttempts", 5);
            double initialTimeout = Settings.GetSetting("InitialLoginFailTimeout", 0.5);

            // A null TimeoutApplied makes the lifted comparison below false, so the first batch
            // always leads to a timeout, not a lock.
            if (dbUser.FailAttempts >= failLoginAttempts)
            {
                // Check lock attempt
                if (dbUser.TimeoutApplied >= (Math.Pow(2, timeoutAttempts) * initialTimeout))
                {
                    // Lock account
                    await LockUser(dbUser, db);
                    // FailAttempts is not reset here. It stays at or above the limit until
                    // InitialiseUserTimeoutData clears it.
                    return AuthenticationResponse.ResponseType.Locked;
                }
                else
                {
                    await TimeoutUser(dbUser, initialTimeout, db);
                    return AuthenticationResponse.ResponseType.Timeout;
                }
            }

            return type;
        }

        /// <summary>
        /// Clears the lock and both timeout fields but leaves FailAttempts as it is, unlike
        /// InitialiseUserTimeoutData.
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
        /// Manual lock: unlike LockUser, no recovery token is created and no e-mail is sent.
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
        /// The lock is saved before the token and e-mail steps, so it stays in place even if those
        /// steps fail.
        /// </summary>
        private static async Task LockUser(User dbUser, AuthContext db)
        {
            dbUser.Locked = true;
            await db.SaveChangesAsync();

            var retrievalToken = await UserData.CreateUserRecoveryToken((int)dbUser.UserID);
            // The system's e-mail, from the primary database: a sign-in without a system token has no session database
            await SchoolData.RunDB(Settings.GetSetting("PrimaryDatabaseName", ""), () => SendEmailToUnlockUser(dbUser, retrievalToken), null);
        }

        private static async Task TimeoutUser(User dbUser, double initialTimeout, AuthContext db)
        {
            // Starts at initialTimeout when no timeout has been applied yet, otherwise doubles the
            // previous length: 0.5 becomes 1, then 2, and so on.
            dbUser.TimeoutApplied = (float?)(dbUser.TimeoutApplied.HasValue ? dbUser.TimeoutApplied.Value * 2 : initialTimeout);
            // The end time is the current time plus TimeoutApplied minutes.
            dbUser.Timeout = ZenvaFen.DatesAndTimes.Now.AddMinutes((double)dbUser.TimeoutApplied.Value);
            // Resetting the count means another full batch of failures is needed before the next
            // timeout or lock.
            dbUser.FailAttempts = 0;
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Users without an e-mail address get no message, but they stay locked.
        /// </summary>
        private static async Task SendEmailToUnlockUser(User user, Guid retrievalToken)
        {
            if (!string.IsNullOrEmpty(user.EmailAddress))
            {
                // First throws if the template lookup returns no templates.
                MessageTemplate template = (await Messaging.Messaging.GetSystemMessageTemplates("RecoveryEmail", 1)).First();

                // The link ends in the token in upper case, for example ".../Recover/" followed by
                // the upper-case GUID.
                string path = Settings.GetSetting("TDS_AuthenticationPath", "") + "/Recover/" + retrievalToken.ToString().ToUpper();

                // The template body's [RecoveryLink] placeholder is replaced with the link. The
                // recipient is the user's own address, which is set as a custom target.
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
                message.Attachments = new List<MessageAttachment>();
                // Each template attachment is copied as an embedded attachment under a fresh id.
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

                // The message is persisted through Store. No sending happens in this method.
                await message.Store();
            }

        }

        /// <summary>
        /// Empty: the methods shown hold no instance state and dispose their own contexts.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// The active sessions of each user of the school, per client system (see GetSummaryForSchool).
        /// </summary>
        public static async Task<IEnumerable<ActivitySummaryEntry>> GetActivitySummary(int schoolId, int requestorId)
        {
            return await GetSummaryForSchool(schoolId, requestorId);
        }

        /// <summary>
        /// The active sessions of every school, for admin and support users (see GetActivitySummaryLog).
        /// </summary>
        public static async Task<IEnumerable<ActivitySummaryEntry>> GetActivitySummary_Admin(int requestorId)
        {
            return await GetActivitySummaryLog(requestorId);
        }

        /// <summary>
        /// Counts the access log entries of the school's users by client system, location, platform,
        /// browser, status and day.
        /// </summary>
        public static async Task<ActivitySummaryEntry_Aggregate> GetActivitySummary_Logins(int schoolId, int requestorId)
        {
            // The school access check is awaited before any log is read.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            // Keeps logs whose user belongs to the given school.
            return await GetActivitySummary_Logins(a => a.User.Schools.Any(b => b.SchoolID == schoolId));
        }

        /// <summary>
        /// The same counts over the access logs of every school, for admin and support users.
        /// </summary>
        public static async Task<ActivitySummaryEntry_Aggregate> GetActivitySummary_Logins_Admin(int requestorId)
        {
            await DataAccessSecurity.CheckSupportAccess(requestorId);
            // Support access is checked, and then the filter accepts every log.
            return await GetActivitySummary_Logins(a => true);
        }

        private static async Task<ActivitySummaryEntry_Aggregate> GetActivitySummary_Logins(System.Linq.Expressions.Expression<Func<AccessLog, bool>> filter)
        {
            AccessLog[] logs;
            // The filter is applied in the query, and the matching rows are then grouped in
            // memory. A very large log table means a large array.
            using (var ctx = await AuthContext.GetContext())
            {
                logs = await ctx.AccessLogs.AsNoTracking().Where(filter).ToArrayAsync();
            }
            Dictionary<int, string> systems;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Maps client system ids to names from the primary database, used to label the
                // ClientSystems counts.
                systems = await db.ClientSystems.AsNoTracking().ToDictionaryAsync(a => a.ID, a => a.Name);
            }
            // An ApplicationID with no known system is keyed by its number as text. Null location,
            // platform, browser or status values are counted under "". Logged is grouped by
            // calendar date, so entries at 09:00 and 17:00 on the same day count as 2 under one
            // key.
            return new ActivitySummaryEntry_Aggregate()
            {
                ClientSystems = logs.GroupBy(a => systems.TryGetValue(a.ApplicationID, out var name) ? name : a.ApplicationID.ToString()).ToDictionary(a => a.Key, a => a.Count()),
                Locations = logs.GroupBy(a => a.Location ?? "").ToDictionary(a => a.Key, a => a.Count()),
                Platforms = logs.GroupBy(a => a.Platform ?? "").ToDictionary(a => a.Key, a => a.Count()),
                Browsers = logs.GroupBy(a => a.Browser ?? "").ToDictionary(a => a.Key, a => a.Count()),
                States = logs.GroupBy(a => a.Status ?? "").ToDictionary(a => a.Key, a => a.Count()),
                Logged = logs.GroupBy(a => a.Logged.Date).ToDictionary(a => a.Key, a => a.Count()),
            };
        }
    }
}
