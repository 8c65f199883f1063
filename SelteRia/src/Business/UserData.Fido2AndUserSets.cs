/*
 * Imports users from a TDF file or from Azure AD groups through the shared ImportUsers step, and
 * keeps FIDO2 credential rows in the authentication context. It also turns queued plain passwords
 * into stored hashes in small batches, issues activation and recovery tokens, and creates, reads
 * and deletes user sets with their memberships. Each method opens its own database context inside
 * a using block and disposes it before returning. Some methods that take a requestor id first call
 * a DataAccessSecurity check, which runs before any context is opened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DataManagers;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.Graph;
using SelteRia.Model.Users;
using ZenvaFen;
using User = SelteRia.Model.User;
using EmailAddress = SelteRia.Model.EmailAddress;
using UserFido2 = SelteRia.DBData.Authentication.Model.UserFido2;

namespace SelteRia.Business
{
    public partial class UserData
    {
        /// <summary>
        /// Reads the TDF through FileManager, which receives the requestor and authentication
        /// session, then maps teacher and student rows into User objects and runs each group
        /// through ImportUsers. Each row's email serves both as the Username and as the single
        /// primary email. The upsert counts and skipped items from both groups are merged into one
        /// log. If both import options are false, an empty log is returned.
        /// </summary>
        public static async Task<NORLAVEX_ImportLog> ImportFromTDF(int schoolId, int tdfId, int requestorId, User_ImportOptions options, Guid authenticationSession, ILogger logger)
        {
            var tdfData = FileManager.GetTDF(tdfId, requestorId, logger, authenticationSession);
            var readerWriter = await tdfData.GetReaderWriter(); ;
            var result = new NORLAVEX_ImportLog();

            if (options.ImportTeachers)
            {
                // The student mapping below is the same except that it fills StudentCode instead
                // of TeacherCode. A blank or null mobile gives an empty number list rather than a
                // number with no value.
                var tResult = await ImportUsers(
                    readerWriter.ReadTeachers().Select(a => new User() { Username = a.Email, Title = a.Title, FirstName = a.FirstName, MiddleName = a.MiddleName, LastName = a.LastName, Emails = new List<EmailAddress>() { new EmailAddress() { Primary = true, Address = a.Email } }, Numbers = (String.IsNullOrEmpty(a.Mobile) ? new PhoneNumber[] { } : new List<PhoneNumber>() { new PhoneNumber() { Type = NORLAVEX_Number.NumberType.Mobile, Number = a.Mobile } }), Gender = a.Gender, Addresses = new StreetAddress[] { }, TeacherCode = a.Code }),

                    schoolId, User.UserType.Teacher, requestorId);

                // Teacher results are appended to the empty result log, so the student results
                // follow them in order.
                result.UpsertCounts.AddRange(tResult.UpsertCounts);
                result.SkippedItems.AddRange(tResult.SkippedItems);
            }

            if (options.ImportStudents)
            {
                var tResult = await ImportUsers(
                    readerWriter.ReadStudents().Select(a => new User() { Username = a.Email, Title = a.Title, FirstName = a.FirstName, MiddleName = a.MiddleName, LastName = a.LastName, Emails = new List<EmailAddress>() { new EmailAddress() { Primary = true, Address = a.Email } }, Numbers = (String.IsNullOrEmpty(a.Mobile) ? new PhoneNumber[] { } : new List<PhoneNumber>() { new PhoneNumber() { Type = NORLAVEX_Number.NumberType.Mobile, Number = a.Mobile } }), Gender = a.Gender, Addresses = new StreetAddress[] { }, StudentCode = a.Code }),

                    schoolId, User.UserType.Student, requestorId);

                result.UpsertCounts.AddRange(tResult.UpsertCounts);
                result.SkippedItems.AddRange(tResult.SkippedItems);
            }


            return result;
        }

        /// <summary>
        /// Each enabled group is fetched from Graph using the mapping's access token and that
        /// group's UserGroupId. The plain-user log becomes the result itself, teacher results are
        /// appended straight away, and student results are held in sResult and appended after the
        /// setting is saved. With ImportUsers off, result stays a fresh empty log.
        /// </summary>
        public static async Task<NORLAVEX_ImportLog> ImportFromAzureAD(int schoolId, Mapping mappingConfig, int requestorId)
        {
            NORLAVEX_ImportLog result = new NORLAVEX_ImportLog();
            NORLAVEX_ImportLog sResult = new NORLAVEX_ImportLog();

            // Convert Azure AD data based on mapping JSON to TDS user objects
            if (mappingConfig.ImportUsers)
            {
                List<User> users = await GraphData.GetAzureADUsers(mappingConfig.AccessToken, mappingConfig.User.UserGroupId, mappingConfig, User.UserType.User, requestorId);

                result = await ImportUsers(users, schoolId, User.UserType.User, requestorId);
            }

            if (mappingConfig.ImportTeachers)
            {
                List<User> teachers = await GraphData.GetAzureADUsers(mappingConfig.AccessToken, mappingConfig.Teacher.UserGroupId, mappingConfig, User.UserType.Teacher, requestorId);

                NORLAVEX_ImportLog tResult = await ImportUsers(teachers, schoolId, User.UserType.Teacher, requestorId);
                result.UpsertCounts.AddRange(tResult.UpsertCounts);
                result.SkippedItems.AddRange(tResult.SkippedItems);
            }

            if (mappingConfig.ImportStudents)
            {
                List<User> students = await GraphData.GetAzureADUsers(mappingConfig.AccessToken, mappingConfig.Student.UserGroupId, mappingConfig, User.UserType.Student, requestorId);

                sResult = await ImportUsers(students, schoolId, User.UserType.Student, requestorId);
            }

            // The email field setting is saved whenever this point is reached, even if none of the
            // import flags were set.
            await SettingsData.AddSetting(schoolId, "AzureADEmailField", mappingConfig.EmailAddress, requestorId);

            result.UpsertCounts.AddRange(sResult.UpsertCounts);
            result.SkippedItems.AddRange(sResult.SkippedItems);

            return result;
        }
        

        /// <summary>
        /// Checks the requestor's access to the user, then inserts one credential row per call. The
        /// long requestor id is cast to int for that check.
        /// </summary>
        public static async Task SetFido2Config(long userId, string deviceName, string credentialId, string passwordlessPublicKey, long requestorId)
        {
            await DataAccessSecurity.CheckUserAccess(userId, (int)requestorId);

            using (var db = await AuthContext.GetContext())
            {
                await db.UserFido2s.AddAsync(new UserFido2() { UserID = userId, DeviceName = deviceName, CredentialId = credentialId, PasswordlessPublicKey = passwordlessPublicKey });

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Looks up the first row with this credential id and replaces only its public key. An
        /// unknown credential id does nothing and saves nothing.
        /// </summary>
        public static async Task UpdateFido2Config(string credentialId, string passwordlessPublicKey)
        {
            using (var db = await AuthContext.GetContext())
            {
                UserFido2 config = await db.UserFido2s.FirstOrDefaultAsync(a => a.CredentialId == credentialId);

                if (config != null)
                {
                    config.PasswordlessPublicKey = passwordlessPublicKey;
                    await db.SaveChangesAsync();                    
                }
            }
        }

        /// <summary>
        /// Removes every row for the user with that device name. If nothing matches, the save runs
        /// with no changes.
        /// </summary>
        public static async Task RemoveFido2Config(int userId, string deviceName, int requestorId)
        {
            await DataAccessSecurity.CheckUserAccess(userId, requestorId);

            using (var db = await AuthContext.GetContext())
            {
                db.UserFido2s.RemoveRange(await db.UserFido2s.Where(a => a.UserID == userId && a.DeviceName == deviceName).ToArrayAsync());

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Returns the public key of the first row found for the user. The query has no ordering,
        /// so when a user has several devices the row chosen is whichever the database yields
        /// first. No row gives a NullReferenceException with a message rather than a null result.
        /// </summary>
        public static async Task<string> GetFido2Config(int userId, int requestorId)
        {
            await DataAccessSecurity.CheckUserAccess(userId, requestorId);

            using (var db = await AuthContext.GetContext())
            {
                UserFido2 config = await db.UserFido2s.FirstOrDefaultAsync(a => a.UserID == userId);

                if (config == null)
                    throw new NullReferenceException("User FIDO2 configuration not found");

                return config.PasswordlessPublicKey;
            }
        }

        /// <summary>
        /// Returns the whole row, or null when the credential id is unknown.
        /// </summary>
        public static async Task<UserFido2> GetFido2Config(string credentialId)
        {
            using (var db = await AuthContext.GetContext())
            {
                return await db.UserFido2s.FirstOrDefaultAsync(a => a.CredentialId == credentialId);
            }            
        }

        /// <summary>
        /// Returns the device name only when the credential id belongs to this user, so a null
        /// result means "not registered to this user".
        /// </summary>
        public static async Task<string> HasFido2CredentialId(long userId, string credentialId)
        {
            using (var db = await AuthContext.GetContext())
            {
                UserFido2 config = await db.UserFido2s.FirstOrDefaultAsync(a => a.UserID == userId && a.CredentialId == credentialId);

                return config?.DeviceName;
            }
        }

        /// <summary>
        /// Returns a list of user IDs who are not system administration users
        /// </summary>
        public static async Task<IEnumerable<int>> FilterSupportUsers(IEnumerable<int> userIds)
        {
            using (var ctx = await AuthContext.GetContext())
            {
                // Collects the ids, from the given list, of users with at least one admin or
                // support link. The int ids are compared after casting the stored UserID.
                long[] specialUsers = await ctx.Users.Include(a => a.AdminUser).Include(a => a.SupportUser).Where(a => userIds.Contains((int)a.UserID) && (a.AdminUser.Any() || a.SupportUser.Any())).Select(a => a.UserID).ToArrayAsync();
                // Filters in memory, keeping the input order and any duplicates. For example,
                // input [1,2,3] where user 2 has an AdminUser row returns [1,3].
                return userIds.Where(a => !specialUsers.Contains(a)).ToArray();
            }
        }

        /// <summary>
        /// Takes at most 100 pending rows, with no ordering, and hashes each plain password with
        /// that user's salt. Rows for deleted users are still removed, just without setting a
        /// password. Saving after each row keeps earlier rows committed if a later one fails.
        /// </summary>
        public static async Task ProcessUserPasswordBatch()
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (PendingUserPassword pass in await db.PendingUserPasswords.Take(100).ToArrayAsync())
                {
                    try
                    {
                        if (!pass.User.IsDeleted)
                            pass.User.Password = AuthenticationData.GetEncryptedPassword(pass.Password, pass.User.PasswordSalt);

                        db.PendingUserPasswords.Remove(pass);
                        await db.SaveChangesAsync();
                    }
                    catch (Exception)
                    {
                        // Rolls back tracked changes from the failed row. Added entities are
                        // detached and all others are reset to Unchanged, so the next iteration's
                        // save does not retry them. The failed pending row stays in the table for
                        // a later batch.
                        foreach (var entry in db.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToArray())
                            entry.State = entry.State == EntityState.Added ? EntityState.Detached : EntityState.Unchanged;
                        Trace.TraceError($"Password not generated for user {pass.UserID}");
                    }
                    
                }
            }
        }

        /// <summary>
        /// Before adding the new token, deletes every activation token older than 48 hours for any
        /// user, plus all existing tokens for this user. Once saved, this user holds only the new
        /// token. For example, a token created 49 hours ago for another user is removed here too.
        /// </summary>
        public static async Task<Guid> CreateUserActivationToken(long userId)
        {
            Guid activationToken = Guid.NewGuid();

            using (AuthContext ctx = await AuthContext.GetContext())
            {

                ctx.ActivationTokens.RemoveRange(await ctx.ActivationTokens.Where(a => a.CreatedOn < DatesAndTimes.Now.AddHours(-48) || a.UserID == userId).ToArrayAsync());

                ctx.ActivationTokens.Add(new ActivationToken() { Token = activationToken, UserID = userId, CreatedOn = DatesAndTimes.Now });

                await ctx.SaveChangesAsync();
            }

            return activationToken;
        }

        /// <summary>
        /// Follows the same rule as activation tokens: recovery tokens older than 48 hours for
        /// anyone, and all tokens for this user, are cleared first.
        /// </summary>
        public static async Task<Guid> CreateUserRecoveryToken(long userId)
        {
            Guid activationToken = Guid.NewGuid();

            using (AuthContext ctx = await AuthContext.GetContext())
            {

                ctx.RecoveryTokens.RemoveRange(await ctx.RecoveryTokens.Where(a => a.CreatedOn < DatesAndTimes.Now.AddHours(-48) || a.UserID == userId).ToArrayAsync());

                ctx.RecoveryTokens.Add(new RecoveryToken() { Token = activationToken, UserID = userId, CreatedOn = DatesAndTimes.Now});

                await ctx.SaveChangesAsync();
            }

            return activationToken;
        }

        public static async Task<TDS_School> GetUserSchool(int userId, int requestorId)
        {
            await DataAccessSecurity.CheckUserAccess(userId, requestorId);

            TDS_School result = null;
            using (AuthContext ctx = await AuthContext.GetContext())
            {


                // Takes the first school whose Users include this user. With no match, the method
                // returns null instead of a TDS_School.
                var query = await ctx.Schools.Where(a => a.Users.Any(b => b.UserID == userId)).FirstOrDefaultAsync();

                if (query != null)
                    result = new TDS_School(query);
            }


            return result;
        }

        /// <summary>
        /// No access check runs here. The set and its memberships are all created unapproved and
        /// written in one SaveChanges, so they are stored together or not at all.
        /// </summary>
        public static async Task AddUserSet(int schoolId, Guid setId, IEnumerable<int> userIds, int requestorId)
        {
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // A set id that is already in use throws before anything is added.
                if (await ctx.UserSets.AnyAsync(a => a.SetID == setId))
                    throw new Exception($"The given set ID ({setId}) already exists");

                ctx.UserSets.Add(new UserSet()
                {
                    SchoolID = schoolId,
                    SetID = setId,
                    CreatedOn = DatesAndTimes.Now,
                    CreatedBy = requestorId,
                    Approved = false
                }); ;

                ctx.UserSetMemberships.AddRange(userIds.Select(a => new UserSetMembership()
                {
                    SetID = setId,
                    UserID = a,
                    Approved = false
                }));

                await ctx.SaveChangesAsync();
            }            
        }

        /// <summary>
        /// Returns all users in the user set
        /// </summary>
        public static async Task<IEnumerable<int>> GetUserSet(Guid setId)
        {
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Returns an empty array for an unknown set id. No requestor check is made.
                return await ctx.UserSetMemberships.Where(a => a.SetID == setId).Select(a => a.UserID).ToArrayAsync();
            }
        }

        public static async Task DeleteUserSet(Guid setId)
        {
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Memberships and the set row are both marked for removal and deleted in one save.
                ctx.UserSetMemberships.RemoveRange(await ctx.UserSetMemberships.Where(a => a.SetID == setId).ToArrayAsync());
                ctx.UserSets.RemoveRange(await ctx.UserSets.Where(a => a.SetID == setId).ToArrayAsync());
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Returns a user set,
        /// </summary>
        public static async Task<IEnumerable<User>> GetUserSetDetails(Guid setId, int requestorId)
        {
            await DataAccessSecurity.CheckUserSetAccess(setId, requestorId);

            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Member ids are widened to long because GetUserList takes long ids.
                long[] userIds = await ctx.UserSetMemberships.Where(a => a.SetID == setId).Select(a => (long)a.UserID).ToArrayAsync();

                return await GetUserList(userIds, requestorId);
            }
        }

        public static async Task<User> GetUserSetRequestor(Guid setId, int requestorId)
        {
            await DataAccessSecurity.CheckUserSetAccess(setId, requestorId);

            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Takes CreatedBy from the matching set. An unknown set id gives the type's
                // default value, which is then passed to GetUser.
                var creatorId = await ctx.UserSets.Where(a => a.SetID == setId).Select(a => a.CreatedBy).FirstOrDefaultAsync();
                return await GetUser(creatorId, requestorId);
            }
        }
    }
}
