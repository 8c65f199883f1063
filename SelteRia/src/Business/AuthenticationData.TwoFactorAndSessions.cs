/*
 * Handles second-factor checks at sign-in, second-factor setup and the removal of user sessions.
 * At sign-in, CheckTwoFactor finds the user's confirmed (non-initial) factor. It either validates
 * a supplied code through ValidateSecondFactor or, for e-mail and SMS, has SendSecurityCode store
 * a fresh code and queue it as a message. Setup runs SendInitialSecurityCode, then SetTwoFactor,
 * which confirms the code and deletes the user's factors of other types. Session clearing deletes
 * matching rows first from each session's own TDS database and then from the authentication
 * database, retrying on concurrency conflicts.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using static SelteRia.Messaging.Types;
using SelteRia.Model;
using ZenvaFen.Security;
using User = SelteRia.DBData.Authentication.Model.User;

namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {
        /// <summary>
        /// Returns the factor type still required. It is None when the user has no confirmed factor
        /// or the supplied code validates, and otherwise the factor's type. Rows marked Initial are
        /// setups not yet confirmed and are ignored. With no code supplied, an e-mail or SMS factor
        /// gets a new code sent, so one call of a sign-in triggers delivery and a later one carries
        /// the code.
        /// </summary>
        public static async Task<UserTwoFactor.TwoFactorTypes> CheckTwoFactor(User user, string secondFactor, AuthContext ctx)
        {
            // Takes the first confirmed factor; SetTwoFactor deletes factors of other types
            // whenever one is confirmed.
            var twoFactor = await ctx.UserTwoFactors.FirstOrDefaultAsync(a => a.UserID == user.UserID && !a.Initial);

            if (twoFactor != null)
            {
                if (secondFactor != null)
                {
                    // A wrong or expired code is not an error: the caller gets the type back and
                    // can ask again.
                    return (await ValidateSecondFactor(twoFactor, secondFactor, ctx)) ? // validated
                        UserTwoFactor.TwoFactorTypes.None : // remove second factor requirement
                        twoFactor.Type; // return current two factor type							
                }
                else
                {
                    // Sending replaces any earlier code and restarts its 30-minute window; an
                    // authenticator needs nothing sent.
                    if (twoFactor.Type != UserTwoFactor.TwoFactorTypes.Authenticator)
                        await SendSecurityCode(user, twoFactor, ctx);
                }

                return twoFactor.Type;
            }

            return UserTwoFactor.TwoFactorTypes.None;
        }

        /// <summary>
        /// E-mail and SMS codes are compared with the stored code and its expiry, and an
        /// authenticator code with the PIN generated from its secret now. Any other type gives
        /// false.
        /// </summary>
        public static async Task<bool> ValidateSecondFactor(UserTwoFactor twoFactor, string secondFactor, AuthContext ctx)
        {
            var result = false;

            switch (twoFactor.Type)
            {
                case UserTwoFactor.TwoFactorTypes.Email:
                case UserTwoFactor.TwoFactorTypes.SMS:
                    // Expiry is inclusive: a code whose ValidTo equals now still passes.
                    result = twoFactor.Secret == secondFactor && twoFactor.ValidTo >= ZenvaFen.DatesAndTimes.Now;
                    break;
                case UserTwoFactor.TwoFactorTypes.Authenticator:
                    result = Security.GenerateAuthenticatorPin(twoFactor.Secret) == secondFactor;
                    break;
            }

            // After a correct e-mail or SMS code, the code and expiry are cleared. With ValidTo
            // null the comparison above fails until a new code is sent, and setting Initial false
            // is how SetTwoFactor promotes a factor under setup. Authenticator secrets stay
            // because every PIN is derived from them.
            if (result && twoFactor.Type != UserTwoFactor.TwoFactorTypes.Authenticator)
            {
                twoFactor.Secret = "";
                twoFactor.ValidTo = null;
                twoFactor.Initial = false;
                // Saves through the caller's context, so any other pending changes on it are
                // written too.
                await ctx.SaveChangesAsync();
            }

            return result;
        }

        /// <summary>
        /// Stores a new random code on the factor, valid for 30 minutes, then queues it to the user
        /// by e-mail or SMS. The initial flag marks a factor being set up, which sign-in does not
        /// ask for. The code is saved before the contact checks below, so if they throw the stored
        /// code remains but nothing is sent.
        /// </summary>
        public static async Task SendSecurityCode(User user, UserTwoFactor twoFactor, AuthContext ctx, bool initial = false)
        {
            var code = Security.GenerateRandomSecurityCode();

            twoFactor.Secret = code;
            twoFactor.Initial = initial;
            twoFactor.ValidTo = ZenvaFen.DatesAndTimes.Now.AddMinutes(30);

            await ctx.SaveChangesAsync();

            // E-mail is the fallback; the shown callers pass only e-mail and SMS factors here.
            SelteRia.Messaging.Types.DistributionType messageType = SelteRia.Messaging.Types.DistributionType.Email;

            switch (twoFactor.Type)
            {
                case UserTwoFactor.TwoFactorTypes.Email:
                    if (string.IsNullOrEmpty(user.EmailAddress))
                    {
                        throw new Exception("You must have an email address on your account prior to enabling email based two factor authentication.");
                    }

                    messageType = SelteRia.Messaging.Types.DistributionType.Email;
                    break;
                case UserTwoFactor.TwoFactorTypes.SMS:
                    if (string.IsNullOrEmpty(user.MobileNumber))
                    {
                        throw new Exception("You must have a mobile phone number on your account prior to enabling email based two factor authentication.");
                    }

                    messageType = SelteRia.Messaging.Types.DistributionType.SMS;
                    break;
            }

            // Only adds a message row addressed to the user; nothing in this method delivers it.
            await SendTwoFactorMessage(messageType, code, user.UserID);
        }

        /// <summary>
        /// The user's second factor in use (the one sign-in asks for), its secret left out.
        /// </summary>
        public static async Task<UserTwoFactor> GetUserTwoFactor(int userId, int requestorId)
        {
            // The access check is awaited before any context is opened.
            await DataAccessSecurity.CheckUserAccess(userId, requestorId);
            using (var ctx = await AuthContext.GetContext())
            {
                // AsNoTracking lets the secret be blanked on the returned object without that
                // change ever being saved; null when the user has no confirmed factor.
                var twoFactor = await ctx.UserTwoFactors.AsNoTracking().FirstOrDefaultAsync(a => a.UserID == userId && !a.Initial);
                if (twoFactor != null) twoFactor.Secret = null;
                return twoFactor;
            }
        }

        /// <summary>
        /// Removes the user's second factors: sign-in asks for none after.
        /// </summary>
        public static async Task DisableTwoFactor(int userId, int requestorId)
        {
            await DataAccessSecurity.CheckUserAccess(userId, requestorId);
            using (var ctx = await AuthContext.GetContext())
            {
                // Every type goes, including factors still being set up.
                ctx.UserTwoFactors.RemoveRange(await ctx.UserTwoFactors.Where(a => a.UserID == userId).ToArrayAsync());
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Where a factor of the type would be sent (the user's e-mail address or mobile number; none for an
        /// authenticator); throws when the user has none.
        /// </summary>
        public static async Task<string> CheckTwoFactorOptionValid(UserTwoFactor.TwoFactorTypes type, int userId)
        {
            using (var ctx = await AuthContext.GetContext())
            {
                // FirstAsync throws when no user has the id.
                var user = await ctx.Users.FirstAsync(a => a.UserID == userId);
                if (type == UserTwoFactor.TwoFactorTypes.Email && string.IsNullOrEmpty(user.EmailAddress))
                    throw new Exception("You must have an email address on your account prior to enabling email based two factor authentication.");
                if (type == UserTwoFactor.TwoFactorTypes.SMS && string.IsNullOrEmpty(user.MobileNumber))
                    throw new Exception("You must have a mobile phone number on your account prior to enabling email based two factor authentication.");
                // An authenticator, or any other type, gives an empty string.
                return type == UserTwoFactor.TwoFactorTypes.Email ? user.EmailAddress : type == UserTwoFactor.TwoFactorTypes.SMS ? user.MobileNumber : "";
            }
        }

        /// <summary>
        /// Starts setting up an e-mail or SMS factor: a code is sent and kept on the user's factor of that type, marked
        /// initial (sign-in does not ask for it) until SetTwoFactor confirms it. An authenticator's secret is the
        /// caller's: nothing is sent.
        /// </summary>
        public static async Task SendInitialSecurityCode(UserTwoFactor.TwoFactorTypes type, int userId)
        {
            // Types other than e-mail and SMS return without doing anything.
            if (type != UserTwoFactor.TwoFactorTypes.Email && type != UserTwoFactor.TwoFactorTypes.SMS)
                return;

            using (var ctx = await AuthContext.GetContext())
            {
                var user = await ctx.Users.FirstAsync(a => a.UserID == userId);
                // Reuses the user's row of this type, confirmed or not, so repeated requests
                // overwrite one code instead of adding rows. If that row was the confirmed factor,
                // it becomes initial again and sign-in stops asking for it until SetTwoFactor
                // confirms it.
                var twoFactor = await ctx.UserTwoFactors.FirstOrDefaultAsync(a => a.UserID == userId && a.Type == type);
                if (twoFactor == null)
                    twoFactor = ctx.UserTwoFactors.Add(new UserTwoFactor { UserID = userId, Type = type }).Entity;

                await SendSecurityCode(user, twoFactor, ctx, true);
            }
        }

        /// <summary>
        /// Makes the type the user's second factor: an e-mail or SMS factor when the response is the code
        /// SendInitialSecurityCode sent, an authenticator with the response as its secret. The user's other factors go.
        /// </summary>
        public static async Task SetTwoFactor(UserTwoFactor.TwoFactorTypes type, string response, int userId)
        {
            using (var ctx = await AuthContext.GetContext())
            {
                // Looked up by type regardless of Initial, so this finds the row
                // SendInitialSecurityCode prepared.
                var twoFactor = await ctx.UserTwoFactors.FirstOrDefaultAsync(a => a.UserID == userId && a.Type == type);
                if (type == UserTwoFactor.TwoFactorTypes.Authenticator)
                {
                    if (twoFactor == null)
                        twoFactor = ctx.UserTwoFactors.Add(new UserTwoFactor { UserID = userId, Type = type }).Entity;
                    // The response is stored as the secret as given; no PIN is checked here, and
                    // CheckAuthenticatorResult is the shown check for that.
                    twoFactor.Secret = response;
                    twoFactor.Initial = false;
                }
                else if (twoFactor == null || !await ValidateSecondFactor(twoFactor, response, ctx))
                {
                    // Reached when no row of this type exists or the code is wrong or expired. On
                    // success, ValidateSecondFactor has already cleared the code, set Initial
                    // false and saved.
                    throw new Exception("The security code given is not correct");
                }

                // Runs only once the factor is accepted, leaving this type as the user's only
                // factor.
                ctx.UserTwoFactors.RemoveRange(await ctx.UserTwoFactors.Where(a => a.UserID == userId && a.Type != type).ToArrayAsync());
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Throws unless the code is the one an authenticator holding the secret shows now.
        /// </summary>
        public static void CheckAuthenticatorResult(string secret, string code)
        {
            // Compares only with the PIN for the current moment, as ValidateSecondFactor does.
            if (Security.GenerateAuthenticatorPin(secret) != code)
                throw new Exception("The code given does not match the authenticator");
        }

        /// <summary>
        /// The otpauth address an authenticator app reads (as a QR code) to take the secret for the user.
        /// </summary>
        public static async Task<string> GetAuthenticatorURL(string secret, int userId)
        {
            using (var ctx = await AuthContext.GetContext())
            {
                var user = await ctx.Users.FirstAsync(a => a.UserID == userId);
                // Username and issuer are escaped for the URL; the secret is placed as given.
                return $"otpauth://totp/{Uri.EscapeDataString(user.Username)}?secret={secret}&issuer={Uri.EscapeDataString("Contoso Scheduling")}";
            }
        }

        /// <summary>
        /// Writes one message with one distribution of the chosen type and one user recipient; the
        /// user id is narrowed from long to int.
        /// </summary>
        private static async Task SendTwoFactorMessage(DistributionType type, string code, long userId)
        {
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Messaging))
            {
                ctx.Messaging_Messages.Add(new Messaging_Message
                {
                    Sender = 1,
                    SchoolID = 1,
                    ClientSystemID = 1,
                    Title = "Contoso Scheduling Two Factor",
                    Content = $"Your timetabling verification code is: {code}",
                    CreateOn = DateTime.UtcNow,
                    Messaging_Message_Distributions = new Messaging_Message_Distribution[] { new Messaging_Message_Distribution { Type = (int)type } },
                    Messaging_Recipients = new Messaging_Recipient[] { new Messaging_Recipient { Type = (int)RecipientType.User, RecipientID = (int)userId } }
                });

                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Returns null when no session has the id; the context is disposed before returning, so
        /// the entity is no longer tracked.
        /// </summary>
        public static async Task<DBData.Authentication.Model.UserSession> GetUserSession(Guid sessionToken)
        {
            DBData.Authentication.Model.UserSession session = null;

            using (var ctx = await AuthContext.GetContext())
            {
                session = await ctx.UserSessions.FirstOrDefaultAsync(a => a.SessionID == sessionToken);
            }

            return session;
        }

        /// <summary>
        /// Same lookup as GetUserSession, but by authentication id instead of session id.
        /// </summary>
        public static async Task<DBData.Authentication.Model.UserSession> GetUserSessionFromAuthToken(Guid authToken)
        {
            DBData.Authentication.Model.UserSession session = null;

            using (var ctx = await DBData.Authentication.AuthContext.GetContext())
            {
                session = await ctx.UserSessions.FirstOrDefaultAsync(a => a.AuthenticationID == authToken);
            }

            return session;
        }

        /// <summary>
        /// Searches the primary database's own session table, matching both token and user, and
        /// wraps the linked client system; null when nothing matches.
        /// </summary>
        public static async Task<SelteRia.Model.ClientSystem> GetClientSystemBySession(Guid authneticationToken, int userId)
        {
            SelteRia.Model.ClientSystem result = null;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                DBData.Primary.Model.ClientSystem systemIdentity = await db.UserSessions.Where(p => p.AuthenticationToken.Equals(authneticationToken) && p.UserID.Equals(userId)).Select(p => p.ClientSystem).FirstOrDefaultAsync();

                if (systemIdentity != null)
                {
                    result = new SelteRia.Model.ClientSystem(systemIdentity, false);
                }
            }

            return result;
        }

        /// <summary>
        /// True when any client system carries the identification token.
        /// </summary>
        public static async Task<bool> IsValidSystemId(Guid id)
        {
            var result = false;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                result = await db.ClientSystems.Where(p => p.IdentificationToken.Equals(id)).AnyAsync();
            }

            return result;
        }

        /// <summary>
        /// Expiry is last access plus the session's timeout in minutes; for example, last access
        /// 10:00 with Timeout 20 gives 10:20.
        /// </summary>
        public static async Task<DateTime> GetSessionTimeout(Guid authToken)
        {
            var result = DateTime.MinValue;

            using (var db = await DBData.Authentication.AuthContext.GetContext())
            {
                // The nullable cast makes a missing session come back as null rather than a
                // default date.
                var timeout = await db.UserSessions.Where(a => a.AuthenticationID == authToken).Select(a => (DateTime?)a.LastAccess.AddMinutes(a.Timeout)).FirstOrDefaultAsync();
                // A missing session gives DateTime.MinValue, which is earlier than any real
                // expiry.
                result = timeout.HasValue ? timeout.Value : DateTime.MinValue;
            }

            return result;
        }

        /// <summary>
        /// Deletes every session of the school from both stores. Up to 10 attempts are made,
        /// retried only on concurrency conflicts, and other exceptions propagate. After 10
        /// conflicts it returns without error.
        /// </summary>
        public static async Task ClearSchoolSessions(int schoolId)
        {
            var attempts = 10;
            var complete = false;

            while (!complete && attempts > 0)
            {
                try
                {
                    using (var ctx = await AuthContext.GetContext())
                    {
                        // Read fresh on every attempt, so a retry sees only what earlier attempts
                        // left.
                        var expiredSessions = await ctx.UserSessions.Where(a => a.SchoolID == schoolId).ToArrayAsync();

                        // Grouped by the database each session names, so each database is opened
                        // once per attempt.
                        foreach (var group in expiredSessions.GroupBy(a => a.Database, b => b))
                        {
                            var authIds = group.Select(a => a.AuthenticationID).ToArray();

                            using (var ctx2 = new TDSContext(group.Key))
                            {
                                // Sessions are matched by their authentication token, with their
                                // file locks loaded into the context before removal.
                                var entities = await ctx2.UserSessions.Include(a => a.FileLocks).Where(a => authIds.Contains(a.AuthenticationToken)).ToArrayAsync();

                                ctx2.UserSessions.RemoveRange(entities);
                                await ctx2.SaveChangesAsync();
                            }

                            // Authentication rows go only after that database's rows are saved, so
                            // a group finished before a conflict is not repeated on retry.
                            ctx.UserSessions.RemoveRange(group);
                            await ctx.SaveChangesAsync();
                        }
                    }

                    // The finally below still counts this attempt, but the loop ends here anyway.
                    complete = true;
                }
                catch (DbUpdateConcurrencyException)
                {
                    // keep going
                }
                finally
                {
                    attempts--;
                }
            }
        }

        /// <summary>
        /// Same two-store removal and retry as ClearSchoolSessions, for all of one user's sessions.
        /// </summary>
        public static async Task ClearUserSessions(int userId)
        {
            var attempts = 10;
            var complete = false;

            while (!complete && attempts > 0)
            {
                try
                {
                    using (var ctx = await AuthContext.GetContext())
                    {
                        // Re-queried on each attempt, as in ClearSchoolSessions.
                        var expiredSessions = await ctx.UserSessions.Where(a => a.UserID == userId).ToArrayAsync();

                        foreach (var group in expiredSessions.GroupBy(a => a.Database, b => b))
                        {
                            var authIds = group.Select(a => a.AuthenticationID).ToArray();

                            using (var ctx2 = new TDSContext(group.Key))
                            {
                                var entities = await ctx2.UserSessions.Include(a => a.FileLocks).Where(a => authIds.Contains(a.AuthenticationToken)).ToArrayAsync();

                                ctx2.UserSessions.RemoveRange(entities);
                                await ctx2.SaveChangesAsync();
                            }

                            ctx.UserSessions.RemoveRange(group);
                            await ctx.SaveChangesAsync();
                        }
                    }

                    complete = true;
                }
                catch (DbUpdateConcurrencyException)
                {
                    // keep going
                }
                finally
                {
                    attempts--;
                }
            }
        }

        /// <summary>
        /// Same two-store removal and retry, for the given authentication tokens; the sequence is
        /// used inside the query and enumerated again on each attempt.
        /// </summary>
        public static async Task ClearUserSessions(IEnumerable<Guid> authenticationTokens)
        {
            var attempts = 10;
            var complete = false;

            while (!complete && attempts > 0)
            {
                try
                {
                    using (var ctx = await AuthContext.GetContext())
                    {
                        // An empty token sequence matches nothing, so nothing is removed.
                        var expiredSessions = await ctx.UserSessions.Where(a => authenticationTokens.Contains(a.AuthenticationID)).ToArrayAsync();

                        foreach (var group in expiredSessions.GroupBy(a => a.Database, b => b))
                        {
                            var authIds = group.Select(a => a.AuthenticationID).ToArray();

                            using (var ctx2 = new TDSContext(group.Key))
                            {
                                var entities = await ctx2.UserSessions.Include(a => a.FileLocks).Where(a => authIds.Contains(a.AuthenticationToken)).ToArrayAsync();

                                ctx2.UserSessions.RemoveRange(entities);
                                await ctx2.SaveChangesAsync();
                            }

                            ctx.UserSessions.RemoveRange(group);
                            await ctx.SaveChangesAsync();
                        }
                    }

                    complete = true;
                }
                catch (DbUpdateConcurrencyException)
                {
                    // keep going
                }
                finally
                {
                    attempts--;
                }
            }
        }

        // State of the expired-session cleanup: whether a run is under way and when the last one ended.
        private static bool CleanupInProgress;
        /// <summary>
        /// Starts at MinValue so the first call is not held back by the interval.
        /// </summary>
        private static DateTime LastEval = DateTime.MinValue;
        // Seconds between cleanup runs.
        private const int SessionEvalRate = 60;

        /// <summary>
        /// Removes sessions idle beyond their own timeout, at most once per SessionEvalRate
        /// seconds. A call made while a run is under way returns at once.
        /// </summary>
        private static async Task ClearExpiredSessions()
        {
            // For example, a run ending at 12:00:00 makes calls return until just after 12:01:00.
            if (CleanupInProgress || LastEval.AddSeconds(SessionEvalRate) >= DateTime.UtcNow)
                return;

            // Set before the first await so calls arriving during the run skip it.
            CleanupInProgress = true;
            var attempts = 10;
            var complete = false;

            try
            {
                while (!complete && attempts > 0)
                {
                    try
                    {
                        using (var ctx = await AuthContext.GetContext())
                        {
                            // A session is expired when LastAccess is earlier than now minus its
                            // Timeout minutes. For example, at 10:30 with Timeout 20 this catches
                            // LastAccess before 10:10, the same expiry GetSessionTimeout reports.
                            var expiredSessions = await ctx.UserSessions.Where(a => a.LastAccess < DateTime.UtcNow.AddMinutes(-a.Timeout)).ToArrayAsync();

                            foreach (var group in expiredSessions.GroupBy(a => a.Database, b => b))
                            {
                                var authIds = group.Select(a => a.AuthenticationID).ToArray();

                                using (var ctx2 = new TDSContext(group.Key))
                                {
                                    // As in the other clear methods, each database's rows and
                                    // their file locks go before the authentication rows.
                                    var entities = await ctx2.UserSessions.Include(a => a.FileLocks).Where(a => authIds.Contains(a.AuthenticationToken)).ToArrayAsync();

                                    ctx2.UserSessions.RemoveRange(entities);
                                    await ctx2.SaveChangesAsync();
                                }

                                ctx.UserSessions.RemoveRange(group);
                                await ctx.SaveChangesAsync();
                            }
                        }

                        // Conflicts leave complete false and retry, up to 10 attempts in all.
                        complete = true;
                    }
                    catch (DbUpdateConcurrencyException) { /* do nothing */ }
                    finally { attempts--; }
                }
            }
            finally
            {
                // The outer finally clears the flag and stamps the time even when the retries run
                // out or an exception escapes, so after a failure the next run still waits the
                // full interval.
                CleanupInProgress = false;
                LastEval = DateTime.UtcNow;
            }
        }
    }
}
