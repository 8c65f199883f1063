/*
 * Signs users in by password, Fido2 passkey or a client system's SAML request, and supplies
 * password helpers for hashing, blacklist checks and random generation. Each sign-in finds an
 * active user, checks the lockout timeout, verifies the credential and picks a school. Inside that
 * school's database (SchoolData.RunDB), BuildResponse then asks for or checks the second factor
 * before a session is made and the timeout data is reset. Fido2 sign-in needs the options
 * GetFido2Challenge built, because the assertion is checked against them. The SAML path validates
 * the request against its client system before any credential check and returns a signed response
 * only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using Fido2NetLib;
using System.Threading.Tasks;
using System.Security.Cryptography;
using SelteRia.Model;
using System.Net.Mail;
using SelteRia.DBData.Authentication.Model;
using SelteRia.Email;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Authentication;
using Microsoft.IdentityModel.Tokens;
using ZenvaFen.Security;
using ZenvaFen.Security.SAML;
using Microsoft.Extensions.Logging;
using User = SelteRia.DBData.Authentication.Model.User;

namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {
        // The system's bcrypt salt for every password hash, from the setting SystemSalt (the placeholder is no salt).
        internal static string SystemSalt => ZenvaFen.Settings.Settings.GetSetting("SystemSalt", "SYSTEM_SALT_PLACEHOLDER");
        // Character sets GenerateRandomPassword draws from: 26 lower, 26 upper, 10 digits, 8 specials.
        private static readonly Random RandomSet = new Random();
        private static readonly char[] PasswordChar = "abcdefghijklmnopqrstuvwxyz".ToCharArray();
        private static readonly char[] PasswordUpper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
        private static readonly char[] PasswordNumbr = "0123456789".ToCharArray();
        private static readonly char[] PasswordSpecl = "!@#$%^&*".ToCharArray();
        /// <summary>
        /// The full list of databases defined in the Schools list.  
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<string>> FullDatabaseList()
        {
            using (AuthContext ctx = await AuthContext.GetContext())
            {
                // Distinct lists each database name once, even when several schools name the same
                // database.
                return await ctx.Schools.Select(a => a.Database).Distinct().ToArrayAsync();
            }
        }
        /// <summary>
        /// Helper
        /// </summary>
        /// <param name="noOfChar"></param>
        /// <returns></returns>
        public static string GenerateRandomPassword(int noOfChar)
        {
            if (RandomSet != null)
            {

                string pass;

                // Whole candidates are rebuilt until CheckPassword finds no blacklisted word, so
                // each retry opens another database context and scans the blacklist again.
                do
                {
                    pass = "";
                    for (int chrCnt = 0; chrCnt < noOfChar; chrCnt++)
                    {
                        switch (RandomSet.Next(0, 3))
                        {
                            case 0:
                                pass += PasswordChar[RandomSet.Next(0, 25)];
                                break;

                            case 1:
                                pass += PasswordUpper[RandomSet.Next(0, 25)];
                                break;
                            case 2:
                                pass += PasswordNumbr[RandomSet.Next(0, 9)];
                                break;
                            case 3:
                                pass += PasswordSpecl[RandomSet.Next(0, 7)];
                                break;

                        }

                    }
                } while (!CheckPassword(pass));

                // When a class is missing, one of its characters goes in front and the last
                // character is dropped, which keeps the length at noOfChar. For example, "ab3Xk"
                // with no special becomes "#ab3X".
                if (pass.IndexOfAny(PasswordChar) < 0)
                {
                    pass = PasswordChar[RandomSet.Next(0, 26)].ToString() + pass.Substring(0, pass.Length - 1);
                }
                if (pass.IndexOfAny(PasswordUpper) < 0)
                {
                    pass = PasswordUpper[RandomSet.Next(0, 26)].ToString() + pass.Substring(0, pass.Length - 1);
                }
                if (pass.IndexOfAny(PasswordNumbr) < 0)
                {
                    pass = PasswordNumbr[RandomSet.Next(0, 10)].ToString() + pass.Substring(0, pass.Length - 1);
                }
                if (pass.IndexOfAny(PasswordSpecl) < 0)
                {
                    pass = PasswordSpecl[RandomSet.Next(0, 8)].ToString() + pass.Substring(0, pass.Length - 1);
                }

                return pass;
            }
            return "";

        }
        /// <summary>
        /// Check passowrd against blacklist words
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool CheckPassword(string password)
        {
            // Both the password and each word are lowercased, so matching ignores case. For
            // example, the word "Spring" rejects "MySpring1!" because "myspring1!" contains
            // "spring".
            string pass = password.ToLower();

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Words are read from the blacklist table one by one, and the first substring
                // match ends the scan with false.
                foreach (string word in ctx.Blacklists.Select(p => p.Word))
                {
                    if (pass.IndexOf(word.ToLower()) != -1)
                    {
                        return false;
                    }
                }

            }
            return true;
        }
        /// <summary>
        /// Encrypt password
        /// </summary>
        /// <param name="password"></param>
        /// <param name="userSalt"></param>
        /// <returns></returns>
        public static string GetEncryptedPassword(string password, string userSalt)
        {
            // Sign-in compares against this same hash of the user's salt and the system salt, so
            // stored passwords must be produced by this method.
            return Security.HashPassword(password, userSalt, SystemSalt);
        }
        /// <summary>
        /// Determine the authentication method of a user
        /// </summary>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<TDS_School.AuthenticationModes> GetUserAuthMode(int requestorId)
        {
            var school = await UserData.GetUserSchool(requestorId, requestorId);
            // A user with no school falls back to plain TDS sign-in.
            if (school == null) return TDS_School.AuthenticationModes.TDS;
            // A school's own non-TDS mode wins over anything set on the user.
            if (school.AuthenticationMode != TDS_School.AuthenticationModes.TDS) return school.AuthenticationMode;

            var userFido2 = await UserData.GetUserFido2Credentials(requestorId);
            // Under TDS mode, any registered Fido2 credential switches the user to passwordless
            // sign-in.
            if (userFido2.Any()) return TDS_School.AuthenticationModes.Passwordless;
            return TDS_School.AuthenticationModes.TDS;
        }
        /// <summary>
        /// GetChallenge for a Fido2 login
        /// </summary>
        /// <param name="fido2"></param>
        /// <param name="username"></param>
        /// <returns>Returns a challenge package for the user.</returns>
        public static async Task<AssertionOptions> GetFido2Challenge(IFido2 fido2, string username)
        {
            // An unknown username throws instead of returning options with an empty allow list.
            var user = await UserData.GetUser(username) ?? throw new NullReferenceException("The username had no related data.");
            var userFido2s = await UserData.GetUserFido2Credentials((int)user.ID);
            List<Fido2NetLib.Objects.PublicKeyCredentialDescriptor> descriptors = [];
            foreach (var config in userFido2s)
            {
                // Each row stores a serialized StoredCredential, and only its descriptor (id and
                // type) is sent to the client.
                var credential = JsonSerializer.Deserialize<Fido2NetLib.Development.StoredCredential>(config.PasswordlessPublicKey);
                descriptors.Add(credential.Descriptor);
            }
            // The returned options must be kept and handed back to AuthenticateUserFido2, which
            // checks that they list every credential of the user. Required user verification makes
            // the authenticator verify the person, not just their presence.
            return fido2.GetAssertionOptions(new GetAssertionOptionsParams { AllowedCredentials = descriptors, UserVerification = Fido2NetLib.Objects.UserVerificationRequirement.Required });
        }
        /// <summary>
        /// GetChallenge for a Fido2 login
        /// </summary>
        /// <param name="fido2"></param>
        /// <param name="userId"></param>
        /// <returns>Returns a challenge package for the user.</returns>
        public static async Task<AssertionOptions> GetFido2Challenge(IFido2 fido2, int userId)
        {
            // No user lookup happens here, so an id without credentials yields options with an
            // empty allow list.
            var userFido2s = await UserData.GetUserFido2Credentials(userId);
            List<Fido2NetLib.Objects.PublicKeyCredentialDescriptor> descriptors = [];
            foreach (var config in userFido2s)
            {
                var credential = JsonSerializer.Deserialize<Fido2NetLib.Development.StoredCredential>(config.PasswordlessPublicKey);
                descriptors.Add(credential.Descriptor);
            }
            return fido2.GetAssertionOptions(new GetAssertionOptionsParams { AllowedCredentials = descriptors, UserVerification = Fido2NetLib.Objects.UserVerificationRequirement.Required });
        }
        /// <summary>
        /// The session's permission masks: every group the user belongs to, merged by bitwise OR.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="system"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private static async Task<Permissions> BuildSessionPermissions(int userId, SelteRia.DBData.Primary.Model.ClientSystem system, TDSContext ctx)
        {
            // Each membership is joined to its group, and each mask is ORed across the groups. For
            // example, ReadSingle masks 5 and 3 give 7. A user with no groups gets 0 in every
            // mask.
            var groups = await ctx.UserGroupMemberships.Where(a => a.UserID == userId).Join(ctx.UserGroups, a => a.GroupID, b => b.ID, (a, b) => b).ToArrayAsync();
            return new Permissions()
            {
                ReadSinglePermissions = groups.Aggregate(0L, (p, g) => p | g.ReadSinglePermissions),
                ReadMultiPermissions = groups.Aggregate(0L, (p, g) => p | g.ReadMultiPermissions),
                ReadAdminPermissions = groups.Aggregate(0L, (p, g) => p | g.ReadAdminPermissions),
                WriteSinglePermissions = groups.Aggregate(0L, (p, g) => p | g.WriteSinglePermissions),
                WriteMultiPermissions = groups.Aggregate(0L, (p, g) => p | g.WriteMultiPermissions),
                WriteAdminPermissions = groups.Aggregate(0L, (p, g) => p | g.WriteAdminPermissions),
            };
        }
        /// <summary>
        /// Create a new user session when the session is authenticated.
        /// </summary>
        /// <param name="systemToken"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static async Task<AuthenticationResponse> CreateUserSession(Guid systemToken, long userId)
        {
            // The token is passed on so that the session is tied to that client system.
            return await AuthenticateUser(userId, systemToken);
        }
        /// <summary>
        /// Create a new user session when the session is authenticated.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static async Task<AuthenticationResponse> CreateUserSession(long userId)
        {
            return await AuthenticateUser(userId);
        }
        /// <summary>
        /// Gneric response builder for successful authentication requests: the user's second factor
        /// is asked for (and checked) before a session is made.
        /// </summary>
        /// <param name="requestType"></param>
        /// <param name="systemToken"></param>
        /// <param name="user"></param>
        /// <param name="school"></param>
        /// <param name="ctx"></param>
        /// <param name="bypassSecondFactor"></param>
        /// <param name="secondFactor"></param>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        private static async Task<AuthenticationResponse> BuildResponse(AuthenticationResponse.RequestType requestType, Guid? systemToken, User user, School school, AuthContext ctx, bool bypassSecondFactor = false, string secondFactor = null, Guid? sessionId = null)
        {
            #region AuthenticationMode Second Factor
            // With bypassSecondFactor set, no second factor is asked for or checked.
            if (!bypassSecondFactor)
            {
                var twoFactor = await CheckTwoFactor(user, secondFactor, ctx);
                // Any type other than None returns here without a session. With no code supplied
                // the response is TwoFactorRequired, and with a code supplied it is
                // TwoFactorIncorrect. The caller resubmits with the code.
                if (twoFactor != UserTwoFactor.TwoFactorTypes.None)
                {
                    return new AuthenticationResponse()
                    {
                        User = user,
                        School = school,
                        TwoFactorType = twoFactor,
                        Response = string.IsNullOrEmpty(secondFactor) ? AuthenticationResponse.ResponseType.TwoFactorRequired : AuthenticationResponse.ResponseType.TwoFactorIncorrect,
                    };
                }
            }
            #endregion

            // A session is made only after the second-factor step, and a token picks the overload
            // that ties the session to that client system.
            var result = systemToken != null ? await CreateUserSession((Guid)systemToken, user.UserID) : await CreateUserSession(user.UserID);
            // Signed in: the failed attempts, timeout and lock start again
            await InitialiseUserTimeoutData(user, ctx);
            // School and user are set on the session result so that callers can log the attempt
            // and build responses from it.
            result.School = school;
            result.User = user;
            // No token, or a token that GetClientSystem does not list, is the hosting site (client system 1)
            ClientSystem system = systemToken != null ? await ClientSystemData.GetClientSystem((Guid)systemToken) : null;

            // Check to see if hosting site and general institution user
            #region AddSecondFactor
            if ((system?.ID ?? 1) == 1 && bypassSecondFactor)
            {
                // The session exists, but a bypassed sign-in on the hosting site reports
                // AddSecondFactor so the caller can prompt for one.
                result.Response = AuthenticationResponse.ResponseType.AddSecondFactor;
                return result;
            }
            #endregion

            result.Response = AuthenticationResponse.ResponseType.Success;
            return result;
        }
        /// <summary>
        /// Authenticate via username and password
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="systemToken"></param>
        /// <param name="bypassSecondFactor"></param>
        /// <param name="secondFactor"></param>
        /// <param name="sessionId"></param>
        /// <param name="schoolId"></param>
        /// <param name="logger"></param>
        /// <returns></returns>
        public static async Task<AuthenticationResponse> AuthenticateUserCredentials(string username, string password, Guid? systemToken = null, bool bypassSecondFactor = false, string secondFactor = null, Guid? sessionId = null, int? schoolId = null, ILogger logger = null)
        {
            // These are declared outside the inner block so the access log after it can still use
            // the user and school once the context is disposed.
            var result = new AuthenticationResponse();
            User user = null;
            School school = null;
            {

                // The context lives until the block's closing brace and stays open through
                // BuildResponse, which also uses it.
                using var ctx = await AuthContext.GetContext();
                // Admin rows and school memberships are loaded because the school choice below
                // depends on both.
                user = await ctx.Users
                    .Include(a => a.AdminUser)
                    .Include(a => a.SupportUser)
                    .Include(a => a.Schools)
                    .ThenInclude(a => a.School)
                    .FirstOrDefaultAsync(a => a.Username == username && a.Active == true);

                if (user == null)
                {
                    // An unknown or inactive username gives the same response as a wrong password.
                    result.Response = AuthenticationResponse.ResponseType.IncorrectUsernamePassword;
                    return result;
                }

                // A timed-out account is rejected before its password is hashed or compared.
                if (await TestTimeout(user, ctx))
                {
                    result.Response = AuthenticationResponse.ResponseType.Timeout;
                    return result;
                }

                if (user.Password != Security.HashPassword(password, user.PasswordSalt, SystemSalt))
                {
                    // The failed attempt is recorded, and the helper decides the response to
                    // return (for example a timeout once the limit is reached).
                    result.Response = await ProcessInvalidLoginAtttempts(user, ctx, AuthenticationResponse.ResponseType.IncorrectUsernamePassword);
                    return result;
                }
                if (schoolId != null)
                {
                    // Only a school the user belongs to is taken, unless the user has admin rows,
                    // in which case any school with that id may be used.
                    school = user.Schools.FirstOrDefault(a => a.SchoolID == schoolId)?.School;
                    if (school == null && user.AdminUser.Any())
                    {
                        school = await ctx.Schools.FirstOrDefaultAsync(a => a.SchoolID == schoolId);
                    }
                }
                else school = user.Schools.FirstOrDefault()?.School;
                if (school == null) throw new Exception("Could not determine valid school");
                // BuildResponse runs against the chosen school's database, where sessions and
                // second factors are read.
                result = await SchoolData.RunDB(school.Database, async () =>
                {
                    return await BuildResponse(AuthenticationResponse.RequestType.Credentials, systemToken, user, school, ctx, bypassSecondFactor, secondFactor, sessionId);
                }, logger);
            }
            // The early returns above leave User null and skip logging, while every BuildResponse
            // outcome sets User and is logged under its response name.
            if (result.User != null)
            {
                await SchoolData.RunDB(school.Database, async () =>
                    {
                        var userId = (int)result.User.UserID;
                        // Without a token, the access is logged against the client system
                        // GetClientSystem(1, 1) returns. If none is found, system id 0 is logged.
                        var system = systemToken != null ? await ClientSystemData.GetClientSystem((Guid)systemToken) : await ClientSystemData.GetClientSystem(1, 1);
                        await LogAccess(userId, system?.ID ?? 0, "TDS Authentication", Enum.GetName(typeof(AuthenticationResponse.ResponseType), result.Response) ?? "");
                    }
                    , logger);
            }
            // Only Success keeps the user on the result, so AddSecondFactor and second-factor
            // prompts return without one.
            if (result.Response != AuthenticationResponse.ResponseType.Success)
            {
                result.User = null;
            }
            return result;
        }
        /// <summary>
        /// Authenticate a user via fido2/passwordless login.
        /// </summary>
        /// <param name="fido2"></param>
        /// <param name="credentialData"></param>
        /// <param name="options"></param>
        /// <param name="systemToken"></param>
        /// <param name="bypassSecondFactor"></param>
        /// <param name="secondFactor"></param>
        /// <param name="sessionId"></param>
        /// <param name="schoolId"></param>
        /// <param name="logger"></param>
        /// <returns></returns>
        public static async Task<AuthenticationResponse> AuthenticateUserFido2(IFido2 fido2, string credentialData, AssertionOptions options, Guid? systemToken = null, bool bypassSecondFactor = false, string secondFactor = null, Guid? sessionId = null, int? schoolId = null, ILogger logger = null)
        {

            var result = new AuthenticationResponse();
            User user = null;
            School school = null;

            // credentialData is the browser's JSON assertion, and its Id selects the owning user.
            var clientResponse = JsonSerializer.Deserialize<Fido2NetLib.AuthenticatorAssertionRawResponse>(credentialData);
            var credentialId = clientResponse.Id;

            {
                using var ctx = await AuthContext.GetContext();
                user = await ctx.Users
                    .Include(a => a.AdminUser)
                    .Include(a => a.SupportUser)
                    .Include(a => a.UserFido2)
                    .Include(a => a.Schools)
                    .ThenInclude(a => a.School)
                    .FirstOrDefaultAsync(a => a.UserFido2.Any(b => b.CredentialId == credentialId) &&  a.Active == true);

                if (user == null)
                {
                    // Unlike password sign-in, an unknown credential throws instead of returning
                    // IncorrectUsernamePassword.
                    throw new Exception("Could not determine valid user");
                }

                if (await TestTimeout(user, ctx))
                {
                    result.Response = AuthenticationResponse.ResponseType.Timeout;
                    return result;
                }

                // Every stored credential of the user must appear, by id bytes and type, in the
                // options' allow list. Options not built for this user by GetFido2Challenge fail
                // here.
                bool valid = true;
                foreach (var config in user.UserFido2)
                {
                    var temp = JsonSerializer.Deserialize<Fido2NetLib.Development.StoredCredential>(config.PasswordlessPublicKey);
                    if (!options.AllowCredentials.Any(
                        a =>
                        a.Id.SequenceEqual(temp.Descriptor.Id)
                        && a.Type == temp.Descriptor.Type
                        )
                    )
                    {

                        valid = false;
                        break;
                    }
                }
                if (!valid) throw new Exception("Fido2 Option tampering detected");

                var credential = JsonSerializer.Deserialize<Fido2NetLib.Development.StoredCredential>(user.UserFido2.First().PasswordlessPublicKey ?? "");
                // The library calls this to confirm the assertion's user handle matches the stored
                // credential's handle byte for byte.
                IsUserHandleOwnerOfCredentialIdAsync callback = (args, cancellationToken) =>
                {
                    return Task.FromResult(credential.UserHandle.SequenceEqual(args.UserHandle));
                };
                // MakeAssertionAsync verifies the signature with the stored public key and checks
                // the signature counter against the stored value.
                var fidoResult = await fido2.MakeAssertionAsync(new MakeAssertionParams { AssertionResponse = clientResponse, OriginalOptions = options, StoredPublicKey = credential.PublicKey, StoredSignatureCounter = credential.SignatureCounter, IsUserHandleOwnerOfCredentialIdCallback = callback });

                // The new counter is saved under the asserted credential id, so the next assertion
                // is compared with it.
                credential.SignatureCounter = fidoResult.SignCount;
                await UserData.UpdateFido2Config(clientResponse.Id, JsonSerializer.Serialize(credential));


                // Fido2 sign-in has no admin fallback, so the school must be one of the user's
                // memberships.
                if (schoolId != null) school = user.Schools.FirstOrDefault(a => a.SchoolID == schoolId)?.School;
                else school = user.Schools.FirstOrDefault()?.School;
                if (school == null) throw new Exception("Could not determine valid school");
                result = await SchoolData.RunDB(school.Database, async () =>
                {
                    return await BuildResponse(AuthenticationResponse.RequestType.Fido2, systemToken, user, school, ctx, bypassSecondFactor, secondFactor, sessionId);
                }
                    , logger);

            }
            // Logging needs the school's database, so both User and School must be set.
            if (result.User != null  && result.School != null)
            {
                await SchoolData.RunDB(result.School.Database, async () =>
                    {
                        var userId = (int)result.User.UserID;
                        var system = systemToken != null ? await ClientSystemData.GetClientSystem((Guid)systemToken) : await ClientSystemData.GetClientSystem(1, 1);
                        await LogAccess(userId, system?.ID ?? 0, "TDS Authentication", Enum.GetName(typeof(AuthenticationResponse.ResponseType), result.Response) ?? "");
                    }
                    , logger);
            }
            // Success and AddSecondFactor keep the user, while every other response clears it.
            if (
                new List<AuthenticationResponse.ResponseType>()
                {
                    AuthenticationResponse.ResponseType.Success,
                    AuthenticationResponse.ResponseType.AddSecondFactor,
                }.Contains(result.Response)
            )
            {
                return result;
            }
            else
            {
                result.User = null;
            }
            return result;
        }
        /// <summary>
        /// The client system a sign-in service request names by its token, from the database that keeps it: its school's
        /// for a school's own system (the school its copy in the sign-in database's Applications names), else the
        /// primary database (as a token before sign-in is looked up).
        /// </summary>
        private static async Task<ClientSystem> GetSAMLClientSystem(Guid systemToken, ILogger logger)
        {
            string database;
            using (var ctx = await AuthContext.GetContext())
                database = await ctx.Applications.Where(a => a.ApplicationToken == systemToken).Select(a => a.School.Database).FirstOrDefaultAsync();
            // With no matching application, the primary database is used. An unknown system throws
            // InvalidInputException instead of returning null.
            return await SchoolData.RunDB(database ?? ZenvaFen.Settings.Settings.GetSetting("PrimaryDatabaseName", ""), () => ClientSystemData.GetClientSystem(systemToken), logger)
                ?? throw new ZenvaFen.Security.Errors.InvalidInputException("The client system is not known");
        }
        /// <summary>
        /// Read a client system's SAML sign-in request, checked against the system's login and response paths.
        /// </summary>
        public static async Task<(ClientSystem System, RequestDigest Request)> ProcessSAMLRequest(Guid systemToken, string samlRequest, bool compressed, string referer, ILogger logger = null)
        {
            var system = await GetSAMLClientSystem(systemToken, logger);
            // The request is parsed and checked against the system's response and login paths, the
            // strict-path flag and the referer. compressed tells the helper how the request is
            // encoded.
            return (system, SamlHelper.ProcessAuthRequest(samlRequest, system.ApplicationResponsePath, system.ApplicationLoginPath, system.EnforceStrictPaths, referer, compressed));
        }
        /// <summary>
        /// Authenticate a client system's SAML sign-in request with username and password (and second factor): on
        /// success the SAML response, signed with the system's certificate, carries the user's attributes and the
        /// session (TDS_SessionID); otherwise there is none.
        /// </summary>
        public static async Task<(AuthenticationResponse SignIn, RequestDigest Request, string Response)> AuthenticateSAMLRequest(Guid systemToken, string issuer, string samlRequest, bool compressed, string referer, string username, string password, string secondFactor, ILogger logger = null)
        {
            // The request is validated first, so an unknown system or a bad request fails before
            // any password is checked.
            var (system, request) = await ProcessSAMLRequest(systemToken, samlRequest, compressed, referer, logger);
            // bypassSecondFactor is false, so a user with a second factor gets TwoFactorRequired
            // until secondFactor carries a code.
            var result = await AuthenticateUserCredentials(username, password, systemToken, false, secondFactor, null, null, logger);
            // Any non-success outcome returns a null SAML response, and the sign-in result tells
            // the caller what to prompt for.
            if (result.Response != AuthenticationResponse.ResponseType.Success)
                return (result, request, null);
            // The session id goes into the response along with the user's SAML attributes, signed
            // with the client system's certificate.
            return (result, request, SamlHelper.GetAuthReponse(issuer, request, result.User.GetSAMLDigest(), result.SessionIdentifier.ToString(), system.Certificate));
        }

    }

}
