/*
 * Authenticates requests and answers authorisation questions against the user session tables. A
 * bearer value, a Basic pair or a NORLAVEX key=value header becomes an AuthenticationSet: each
 * scheme parses its header, resolves the session through GetSessionDetails, and runs its own
 * checks on the token, the time window or the computed response. The same class records access log
 * rows built from request headers and decides whether a school's password expiry setting forces a
 * reset. Impersonation requests all end in GetAsDelegate. Permission queries turn a session's six
 * bit masks into an access level, a scope and the organisation units that scope reaches. No state
 * is shared between the methods, and each one opens and disposes its own database context.
 */
using ZenvaFen;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using SelteRia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.SPModels;
using ZenvaFen.Security.Errors;
using ZenvaFen.Session;
using static ZenvaFen.Security.Security;
using ZenvaFen.Security;
using ZenvaFen.Foundation;
using SelteRia.Authentication;
using AccessLog = SelteRia.DBData.Authentication.Model.AccessLog;
using School = SelteRia.DBData.Authentication.Model.School;

namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {
        //Authentication APIs
        private async static Task<AuthenticationSet> ValidateBearer(string authorisation, string requestMethod, bool sessionRequired)
        {
            // A null or empty header fails here with the same fault text as a value that cannot be
            // parsed, so callers cannot tell the two cases apart.
            if (string.IsNullOrEmpty(authorisation)) throw new FaultException<UnauthorisedBasicFault>(
                    new UnauthorisedBasicFault("The authorization header was missing, blank, or malformed"),
                    new FaultReason("The authorization header was missing, blank, or malformed"),
                    new FaultCode("Unauthorised Bearer"), "");

            AuthenticationSet result;
            Guid authToken;
            // For a bearer, the whole header value must be a GUID. A value such as "abc" goes to
            // the else branch and throws.
            if (Guid.TryParse(authorisation, out authToken))
            {
                result = new AuthenticationSet();
                result.AuthenticationToken = authToken;

                // sessionRequired is passed on to GetSessionDetails unchanged, so that method
                // decides how a token with no session is handled.
                var sessionInfo = await GetSessionDetails(result.AuthenticationToken, sessionRequired);
                result.SessionInfo = sessionInfo;
            }
            else throw new FaultException<UnauthorisedBasicFault>(
                    new UnauthorisedBasicFault("The authorization header was missing, blank, or malformed"),
                    new FaultReason("The authorization header was missing, blank, or malformed"),
                    new FaultCode("Unauthorised Bearer"), "");

            return result;
        }
        private async static Task<AuthenticationSet> ValidateBasic(string authorisation, string requestMethod, bool sessionRequired)
        {
            // The value is decoded from base64 as UTF-8 text and split on ':' with empty entries
            // removed. "a::b" gives two elements. Text with no colon gives one element and fails
            // the length check. Elements after the second are ignored. Convert.FromBase64String
            // throws its own FormatException for input that is not valid base64, before any fault
            // is built.
            string[] authElements = Encoding.UTF8.GetString(Convert.FromBase64String(authorisation)).Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (authElements.Length < 2) throw new FaultException<UnauthorisedBasicFault>(
                    new UnauthorisedBasicFault("The authorization header was missing, blank, or malformed"),
                    new FaultReason("The authorization header was missing, blank, or malformed"),
                    new FaultCode("Unauthorised Basic"), "");

            AuthenticationSet result;
            Guid systemToken, sharedSecret;
            // Both parts must parse as GUIDs. The first part is the token used to look up the
            // session, and the second is the secret checked below.
            if (Guid.TryParse(authElements[0], out systemToken) && Guid.TryParse(authElements[1], out sharedSecret))
            {
                result = new AuthenticationSet();
                result.AuthenticationToken = systemToken;

                var sessionInfo = await GetSessionDetails(result.AuthenticationToken, sessionRequired);
                // The secret must equal the AuthenticationToken on the returned session details. A
                // mismatch gives the "invalid" fault rather than "malformed", so a well-formed
                // header with a wrong secret can be told apart from a garbled one.
                if (sessionInfo.AuthenticationToken != sharedSecret) throw new FaultException<UnauthorisedBasicFault>(
                        new UnauthorisedBasicFault("The authorization header was invalid"),
                        new FaultReason("The authorization header was invalid"),
                        new FaultCode("Unauthorised Basic"), "");

                result.SessionInfo = sessionInfo;
            }
            else throw new FaultException<UnauthorisedBasicFault>(
                    new UnauthorisedBasicFault("The authorization header was missing, blank, or malformed"),
                    new FaultReason("The authorization header was missing, blank, or malformed"),
                    new FaultCode("Unauthorised Basic"), "");

            return result;
        }
        /// <summary>
        /// The header must contain the keys time, username, application and response. A missing key
        /// throws KeyNotFoundException from the dictionary indexer, not a fault.
        /// </summary>
        private static async Task<AuthenticationSet> ValidateNORLAVEX(string authorisation, string requestUri, string requestMethod, bool sessionRequired)
        {
            //Extract Header Information
            var headerValues = ExtractNORLAVEXHeaderValues(authorisation);

            AuthenticationSet result;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                //check for expired header based on timestamp
                DateTime headerDateTime = DateTime.Parse(headerValues["time"]);
                // The header time must lie within 5 seconds of now in either direction. A header 6
                // seconds old, or 6 seconds ahead, is rejected.
                if (Math.Abs((headerDateTime - DateTime.UtcNow).TotalSeconds) > 5)
                {
                    throw new FaultException<UnauthorisedUserFault>(
                    new UnauthorisedUserFault("The authorization header has exired"),
                    new FaultReason("The authorization header has exired"),
                    new FaultCode("Unauthenticated NORLAVEX"), "");
                }

                // new Guid throws FormatException for a username that is not a GUID. The Bearer
                // and Basic schemes use TryParse instead and return a fault.
                Guid authToken = new Guid(headerValues["username"]);
                var sessionInfo = await GetSessionDetails(authToken, sessionRequired);

                // A ClientSystemID of zero or less is treated as having no live session, whatever
                // sessionRequired was.
                if (sessionInfo.ClientSystemID <= 0)
                {
                    //Either an attempt is being made to hack by reusing an old token, or the session has simply expired. Just pretend it didn't exist
                    throw new FaultException<UnauthorisedUserFault>(
                        new UnauthorisedUserFault("Unauthorised: The current session has expired or you are unauthenticated, please re-authenticate"),
                        new FaultReason("Unauthorised: The current session has expired or you are unauthenticated, please re-authenticate"),
                        new FaultCode("Unauthenticated User"), "");
                }

                result = new AuthenticationSet
                {
                    AuthenticationToken = authToken,
                    SessionInfo = sessionInfo,
                };

                //Validate Against NORLAVEX
                var expectedApp = headerValues["application"];
                // Both checks must pass. First, the application value must match the session's
                // IdentificationToken as Guid.ToString renders it: lower case with hyphens, so an
                // upper-case GUID fails. Second, the response must equal what
                // Security.GenerateTDSValue computes from the token, the application, the
                // session's AuthenticationToken, the raw time text, the method and the URI.
                // Because the raw time string is used, the client must send exactly the text it
                // fed into the computation.
                if (expectedApp != sessionInfo.IdentificationToken.ToString() || headerValues["response"] != Security.GenerateTDSValue(authToken.ToString(), headerValues["application"], sessionInfo.AuthenticationToken.ToString(), headerValues["time"], requestMethod, requestUri))
                {
                    throw new FaultException<UnauthorisedDigestFault>(
                        new UnauthorisedDigestFault("The authorization header was invalid"),
                        new FaultReason("The authorization header was invalid"),
                        new FaultCode("Unauthorised NORLAVEX"), "");
                }
            }

            return result;
        }
        /// <summary>
        /// Uses the same header format as ValidateNORLAVEX, with three differences. The window is
        /// one hour instead of 5 seconds, a session is always required, and the response is
        /// computed without method or URI. One header therefore stays valid for any request within
        /// that hour.
        /// </summary>
        private static async Task<AuthenticationSet> ValidateNORLAVEXParty(string authorisation)
        {
            //Extract Header Information
            var headerValues = ExtractNORLAVEXHeaderValues(authorisation);

            AuthenticationSet result;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                //check for expired header based on timestamp
                DateTime headerDateTime = DateTime.Parse(headerValues["time"]);
                // TotalHours > 1 rejects a header 61 minutes away from now and accepts one 59
                // minutes away.
                if (Math.Abs((headerDateTime - DateTime.UtcNow).TotalHours) > 1)
                {
                    throw new FaultException<UnauthorisedUserFault>(
                    new UnauthorisedUserFault("The authorization header has exired"),
                    new FaultReason("The authorization header has exired"),
                    new FaultCode("Unauthenticated NORLAVEX"), "");
                }

                Guid authToken = new Guid(headerValues["username"]);
                var sessionInfo = await GetSessionDetails(authToken, true);

                if (sessionInfo.ClientSystemID <= 0)
                {
                    //Either an attempt is being made to hack by reusing an old token, or the session has simply expired. Just pretend it didn't exist
                    throw new FaultException<UnauthorisedUserFault>(
                        new UnauthorisedUserFault("Unauthorised: The current session has expired or you are unauthenticated, please re-authenticate"),
                        new FaultReason("Unauthorised: The current session has expired or you are unauthenticated, please re-authenticate"),
                        new FaultCode("Unauthenticated User"), "");
                }

                result = new AuthenticationSet();
                result.AuthenticationToken = authToken;
                result.SessionInfo = sessionInfo;

                //Validate Against NORLAVEX
                if (headerValues["application"] != sessionInfo.IdentificationToken.ToString() || headerValues["response"] != Security.GenerateTDSPartyValue(authToken.ToString(), headerValues["application"], sessionInfo.AuthenticationToken.ToString(), headerValues["time"]))
                {
                    throw new FaultException<UnauthorisedDigestFault>(
                        new UnauthorisedDigestFault("The authorization header was invalid"),
                        new FaultReason("The authorization header was invalid"),
                        new FaultCode("Unauthorised NORLAVEX"), "");
                }
            }

            return result;
        }

        /// <summary>
        /// The header is split on commas, and each entry is split at its first '='. Spaces are
        /// removed from the key and double quotes from the value, so ` username="x"` becomes key
        /// "username" and value "x". Keys are case-sensitive. An entry with no '=' makes
        /// Substring(0, -1) throw ArgumentOutOfRangeException. A repeated key makes Dictionary.Add
        /// throw ArgumentException. A comma inside a quoted value splits that value into two
        /// entries.
        /// </summary>
        public static Dictionary<string, string> ExtractNORLAVEXHeaderValues(string authorisation)
        {
            Dictionary<string, string> headerValues = new Dictionary<string, string>();
            foreach (var entry in authorisation.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equalsLocation = entry.IndexOf("=");
                headerValues.Add(entry.Substring(0, equalsLocation).Replace(" ", ""), entry.Substring(equalsLocation + 1, entry.Length - equalsLocation - 1).Replace("\"", ""));
            }

            return headerValues;
        }

        /// <summary>
        /// The cookie name is the encrypted client token. If such a cookie exists, its decrypted
        /// value is returned. Otherwise the result is the current time in the sortable "s" pattern,
        /// yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        public async static Task<string> GetSessionTimeOut(string clientToken)
        {
            string clientTokenCookieName = await ZenvaFen.Security.Security.EncryptData(clientToken, false);
            if (SessionAccess.CurrentContext.Request.Cookies[clientTokenCookieName] != null)
            {
                return await ZenvaFen.Security.Security.DecryptData(SessionAccess.CurrentContext.Request.Cookies[clientTokenCookieName], false);
            }

            return DatesAndTimes.Now.ToString("s");
        }
        /// <summary>
        /// Supplies the fixed source label "NORLAVEX Authentication" and delegates to the
        /// four-argument overload.
        /// </summary>
        public async static Task LogAccess(int userId, int clientSystemId, string status)
        {
            await LogAccess(userId, clientSystemId, "NORLAVEX Authentication", status);
        }
        public async static Task LogAccess(int userId, int clientSystemId, string source, string status)
        {
            // Client hint headers arrive as JSON strings with their quotes, for example
            // "\"Windows\"", so they are deserialized to strip the quotes. An empty or absent
            // header becomes null.
            string platformHint = SessionAccess.CurrentContext?.Request?.Headers["Sec-CH-UA-Platform"].ToString();
            platformHint = string.IsNullOrEmpty(platformHint) ? null : JsonSerializer.Deserialize<string>(platformHint);


            string platformVersionHint = SessionAccess.CurrentContext?.Request?.Headers["Sec-CH-UA-Platform-Version"].ToString();
            platformVersionHint = string.IsNullOrEmpty(platformVersionHint) ? null : JsonSerializer.Deserialize<string>(platformVersionHint);

            // The mobile hint is "?1" or "?0" and is compared as raw text, not deserialized.
            string mobileHint = SessionAccess.CurrentContext?.Request?.Headers["Sec-CH-UA-Mobile"].ToString();

            Version versionValue = null;
            // A version string that Version.TryParse rejects, such as "unknown", leaves
            // versionValue null rather than failing.
            if (platformVersionHint == null || !Version.TryParse(platformVersionHint, out versionValue)) versionValue = null;
            // When a request exists, an absent header reads as an empty string rather than null,
            // so mobileValue becomes false. It is null only when there is no current context at
            // all.
            bool? mobileValue = mobileHint == null ? null : mobileHint == "?1";

            // Without a request or connection, the user agent and IP fall back to empty strings,
            // so the browser and platform are derived from empty input.
            string userAgent = SessionAccess.CurrentContext?.Request?.Headers["User-Agent"].ToString() ?? "";
            string ipAddress = SessionAccess.CurrentContext?.Connection?.RemoteIpAddress?.ToString() ?? "";
            string browser = ClientBrowser.FromUserAgent(userAgent);
            string platform = ZenvaFen.Foundation.OperatingSystem.FromUserAgent(mobileValue, platformHint, versionValue, userAgent);


            // Each call adds exactly one row with a new GUID ID. The row gets a country looked up
            // from the IP and the DatesAndTimes.Now timestamp, and it is saved immediately.
            using (var db = await AuthContext.GetContext())
            {
                db.AccessLogs.Add(new AccessLog
                {
                    ID = Guid.NewGuid(),
                    UserID = userId,
                    IPAddress = ipAddress,
                    Location = GeographicData.GetCountryForIP(ipAddress),
                    ApplicationID = clientSystemId,
                    Browser = browser,
                    Platform = platform,
                    Source = source,
                    Status = status,
                    Logged = DatesAndTimes.Now
                });
                await db.SaveChangesAsync();
            }
        }
        /// <summary>
        /// Reading the school row first is needed because its Database value selects the context
        /// that holds the school's settings. An unknown schoolId throws before any setting is read.
        /// </summary>
        private async static Task<bool> IsResetPasswordRequired(long userId, long schoolId)
        {
            School school;
            using (var ctx = await AuthContext.GetContext())
            {
                school = await ctx.Schools.FirstOrDefaultAsync(a => a.SchoolID == schoolId);
            }
            if (school == null)
                throw new Exception("The given school was not found");

            using (var ctx = new TDSContext(school.Database, false, false))
            {
                bool result = false;
                // Expiry applies only when EnablePasswordExpiry is true and
                // PasswordExpiredAfterNMonth is above 0. Either default (false or 0) turns it off.
                bool passwordExpiryEnabled = await SettingsData.GetSetting(schoolId, "EnablePasswordExpiry", ctx, false);
                int passwordExpiredMonthCounter = await SettingsData.GetSetting(schoolId, "PasswordExpiredAfterNMonth", ctx, 0);
                if (passwordExpiryEnabled && passwordExpiredMonthCounter > 0)
                {
                    // GetPasswordHistories returns the newest entry first, so this is the latest
                    // password change. A user with no history is never forced to reset.
                    var passwordHistory = (await GetPasswordHistories(userId)).FirstOrDefault();
                    if (passwordHistory != null)
                    {
                        // For example, with PasswordExpiredAfterNMonth = 3 and a month difference
                        // of 3 from the last change to now, 3 >= 3 gives true. A difference of 2
                        // gives false.
                        int monthDiff = UtilityMethods.GetMonthDifference(passwordHistory.CreatedOn, DateTime.UtcNow);
                        if (monthDiff >= passwordExpiredMonthCounter)
                        {
                            result = true;
                        }
                    }
                }
                return result;
            }
        }

        public async static Task<IEnumerable<UserPasswordHistory>> GetPasswordHistories(long userId)
        {
            using (var ctx = await AuthContext.GetContext())
            {
                // The rows are ordered newest first and materialised with ToArrayAsync before the
                // context is disposed, so callers can enumerate them afterwards.
                return await ctx.PasswordHistory.Where(a => a.UserID == userId).OrderByDescending(a => a.CreatedOn).ToArrayAsync();
            }
        }

        public static async Task ImpersonateUser(int userId, int requestorId, Guid authenticationToken)
        {
            // The user ID is passed through as given. The permission and access checks all happen
            // in GetAsDelegate.
            await GetAsDelegate(userId, requestorId, authenticationToken);
        }
        public static async Task ImpersonateTeacher(string teacherCode, int schoolId, int requestorId, Guid authenticationToken)
        {
            // Teachers are matched by code, and recycled rows (RecycledOn set) are excluded.
            await ImpersonatePerson(ctx => ctx.Teachers.Where(a => a.Code == teacherCode && a.RecycledOn == null).Select(a => a.Person), schoolId, requestorId, authenticationToken, "Failed to find user.");
        }

        public static async Task ImpersonateStudent(string studentCode, int schoolId, int requestorId, Guid authenticationToken)
        {
            // Students are matched by code, and recycled rows are excluded, as for teachers.
            await ImpersonatePerson(ctx => ctx.Students.Where(a => a.Code == studentCode && a.RecycledOn == null).Select(a => a.Person), schoolId, requestorId, authenticationToken, "Failed to find student.");
        }

        /// <summary>
        /// Impersonates the login of the first of the people who belong to the school.
        /// </summary>
        private static async Task ImpersonatePerson(Func<TDSContext, IQueryable<DBData.Primary.Model.Person>> people, int schoolId, int requestorId, Guid authenticationToken, string notFound)
        {
            int userId;
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The matched people are narrowed to those linked to the school, and then to their
                // non-recycled users. There is no ordering, so when several users match, the
                // database decides which UserID comes first.
                userId = await people(ctx).Where(a => a.SchoolPeople.Any(b => b.SchoolID == schoolId))
                    .SelectMany(a => a.Users).Where(a => a.RecycledOn == null).Select(a => a.UserID).FirstOrDefaultAsync();
            }
            // FirstOrDefaultAsync yields 0 when nothing matches, and 0 is taken to mean not found.
            // The caller's message is thrown.
            if (userId == 0)
            {
                throw new Exception(notFound);
            }
            await GetAsDelegate(userId, requestorId, authenticationToken);
        }

        public static async Task EndImpersonation(Guid authenticationToken)
        {
            // ImpersonateEnd is an instance method, so a throwaway instance is created and
            // disposed around the call.
            using (var ctx = new AuthenticationData())
            {
                await ctx.ImpersonateEnd(authenticationToken);
            }
        }

        #region Authorisation

        public async static Task<AccessLevel> CheckUserPermission(Guid authenticationToken, AccessScope scope, Permission permission, Guid? clientToken = null)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The session is found by its authentication token. When clientToken is given, the
                // session's client system must also have that identification token, so a token
                // used from another client system finds nothing.
                var session = await db.UserSessions.Include(a => a.ClientSystem).Where(a => a.AuthenticationToken == authenticationToken && (clientToken == null || a.ClientSystem.IdentificationToken == clientToken)).Select(a => new CORE_GetSessionDetails
                {
                    UserID = a.UserID,
                    ImpersonatingID = a.ImpersonatingID,
                    SchoolID = a.SchoolID,
                    ClientSystemID = a.ClientSystem.ID,
                    IdentificationToken = a.ClientSystem.IdentificationToken,
                    AuthenticationToken = a.ClientSystem.AuthenticationToken,
                    ReadSinglePermissions = a.ReadSinglePermissions,
                    ReadMultiPermissions = a.ReadMultiPermissions,
                    ReadAdminPermissions = a.ReadAdminPermissions,
                    WriteSinglePermissions = a.WriteSinglePermissions,
                    WriteMultiPermissions = a.WriteMultiPermissions,
                    WriteAdminPermissions = a.WriteAdminPermissions,
                }).FirstOrDefaultAsync();

                // No matching session comes back as null, and the private overload turns null into
                // NoAccess instead of throwing.
                return CheckUserPermission(session, scope, permission);
            }
        }

        /// <summary>
        /// The session's access to the permission at the scope, read from its six permission masks;
        /// no session gives no access.
        /// </summary>
        private static AccessLevel CheckUserPermission(CORE_GetSessionDetails session, AccessScope scope, Permission permission)
        {
            if (session == null)
                return AccessLevel.NoAccess;

            var permissions = new PermissionSet(session.ReadSinglePermissions, session.ReadMultiPermissions, session.ReadAdminPermissions,
                session.WriteSinglePermissions, session.WriteMultiPermissions, session.WriteAdminPermissions, session.IsAdmin, session.IsSupport, false);
            // Any scope other than Single, Multi or Admin, such as None, gives NoAccess.
            switch (scope)
            {
                case AccessScope.Single: return permissions.GetSinglePermission(permission);
                case AccessScope.Multi: return permissions.GetMultiPermission(permission);
                case AccessScope.Admin: return permissions.GetAdminPermission(permission);
                default: return AccessLevel.NoAccess;
            }
        }
        public async static Task<bool> CheckSessionAge(Guid authenticationToken, string database = null, int buffer = 0)
        {
            // When a database name is given, the session is looked up there instead of in the
            // primary database.
            using (var db = database != null ? new TDSContext(database, false, false) : new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // If no session matches, FirstOrDefaultAsync gives DateTime.MinValue, so the
                // computed age is huge and the method returns false.
                var sessionCreated = await db.UserSessions.Include(a => a.ClientSystem).Where(a => a.AuthenticationToken == authenticationToken).Select(a => a.Created).FirstOrDefaultAsync();

                //2 minutes is a hard coded value, but if we need to update it we can update it in this function... just do a project find method to look for all uses of the CheckSessionAge fct
                return (DateTime.UtcNow - sessionCreated).TotalMilliseconds < 120000 - buffer;
            }
        }

        public async static Task<Access> GetUserHierarchyAccess(Guid authenticationToken, AccessLevel level, Permission permission)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                var session = await db.UserSessions.Where(a => a.AuthenticationToken == authenticationToken).FirstOrDefaultAsync();
                // Unlike CheckUserPermission, a missing session throws here instead of returning
                // no access.
                if (session == null) throw new Exception("No valid session found");

                // GetEffectiveAccess tries the admin, then multi, then single masks, so the widest
                // granting scope is the one used below.
                var effectiveAccess = GetEffectiveAccess(session, level, permission);

                if (effectiveAccess.AccessLevel == AccessLevel.NoAccess || effectiveAccess.AccessScope == AccessScope.None)
                {
                    throw new Exception("No access granted");
                }
                if (effectiveAccess.AccessScope == AccessScope.Admin)
                {
                    // Admin scope reaches every top-level unit (ParentID null) of the session's
                    // school, with no per-user lookup.
                    var organisationAccessT = db.OrganisationUnits.Where(a => a.SchoolID == session.SchoolID && a.ParentID == null).ToArrayAsync();

                    effectiveAccess.OrganisationAccess = await organisationAccessT;
                }
                else
                {
                    // Other scopes ask the CORE_UserOrganisationAccess procedure for the user's
                    // units. Its last argument is true only for Single scope. The rows are then
                    // copied into OrganisationUnit objects, with Type cast to the enum.
                    var organisationAccessT = db.StoredProcedures.CORE_UserOrganisationAccess(session.SchoolID, session.UserID, effectiveAccess.AccessScope == AccessScope.Single);
                    var organisationAccess = await organisationAccessT;
                    effectiveAccess.OrganisationAccess = organisationAccess.Select(a => new OrganisationUnit { ID = a.ID, SchoolID = a.SchoolID, ParentID = a.ParentID, Name = a.Name, Type = (OrganisationUnitType)a.Type }).ToArray();
                }
                return effectiveAccess;
            }
        }
        public async static Task<PermissionSet> GetUserPermissions(int userId, Guid? authenticationToken = null, string dbName = null)
        {
            PermissionSet result = new PermissionSet();
            // With no dbName the primary database is used. Otherwise the named database is used.
            using (var db = dbName == null ? new TDSContext(TDSContext.ConnectionType.Primary, false, false) : new TDSContext(dbName, false, false))
            {
                // ClearExpiredSessions runs before the permissions are read, on every call.
                await ClearExpiredSessions();

                var userDetail = (await db.StoredProcedures.CORE_Permissions(userId, authenticationToken)).FirstOrDefault();
                // When the procedure returns no row, the default PermissionSet created above is
                // returned.
                if (userDetail != null)
                {
                    result = new PermissionSet
                    (
                        userDetail.ReadSinglePermissions,
                        userDetail.ReadMultiPermissions,
                        userDetail.ReadAdminPermissions,

                        userDetail.WriteSinglePermissions,
                        userDetail.WriteMultiPermissions,
                        userDetail.WriteAdminPermissions,

                        await CheckHasAdmin(userId),
                        await CheckHasSupport(userId),
                        userDetail.IsStudent
                    );
                }
            }

            return result;
        }
        /// <summary>
        /// Differs from GetUserPermissions in several ways. The token is passed as null, and the
        /// primary database is always used. ClearExpiredSessions is not called. The context is
        /// closed before CheckHasAdmin and CheckHasSupport run.
        /// </summary>
        public async static Task<PermissionSet> GetUserStaticPermissions(int userId)
        {
            PermissionSet result = new PermissionSet();

            CORE_PermissionsResult userDetail;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                userDetail = (await db.StoredProcedures.CORE_Permissions(userId, null)).FirstOrDefault();
            }
            if (userDetail != null)
            {
                result = new PermissionSet
                (
                    userDetail.ReadSinglePermissions,
                    userDetail.ReadMultiPermissions,
                    userDetail.ReadAdminPermissions,

                    userDetail.WriteSinglePermissions,
                    userDetail.WriteMultiPermissions,
                    userDetail.WriteAdminPermissions,

                    await CheckHasAdmin(userId),
                    await CheckHasSupport(userId),
                    userDetail.IsStudent
                );
            }

            return result;
        }

        #endregion
    }
}
