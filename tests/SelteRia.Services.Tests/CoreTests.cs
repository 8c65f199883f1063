/*
 * Runs end-to-end checks of the core client calls against the shared test server of the Server
 * collection. Data is seeded through Server.SeedUser or written straight into AuthContext or
 * TDSContext. A test signs in for a session Guid and makes BrataZo.Client calls under that session
 * through As. It then asserts on the returned values and, in several tests, on the database rows
 * the calls leave behind. Tests that create schools wrap their body in WithAddedSchoolDatabases,
 * so the new databases get a run-specific name and are dropped afterwards.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BrataZo.Services;
using Fido2NetLib.Objects;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using Auth = SelteRia.DBData.Authentication.Model;
using Primary = SelteRia.DBData.Primary.Model;
using AuthenticationModes = SelteRia.Model.TDS_School.AuthenticationModes;
using TwoFactorTypes = SelteRia.DBData.Authentication.Model.UserTwoFactor.TwoFactorTypes;

namespace SelteRia.Services.Tests;

/// <summary>
/// The core jobs of 001's clients (sign-in, users, groups, client systems, schools, subscriptions, settings, logs,
/// geography, maintenance messages) through BrataZo.Client against the server.
/// </summary>
[Collection("Server")]
public class CoreTests
{
    /// <summary>
    /// SignIn expects this to be the password of the users Server.SeedUser creates.
    /// </summary>
    private const string Password = "Timetable-1";

    /// <summary>
    /// Runs a client call with the given session as the ambient auth context, so the server sees it
    /// as that session's user. The overload below does the same for calls with no result.
    /// </summary>
    private static Task<T> As<T>(Guid session, Func<Task<T>> call) => CallContext.CallInAuthContext(session, call);
    private static Task As(Guid session, Func<Task> call) => CallContext.CallInAuthContext(session, call);

    /// <summary>
    /// Password sign-in that fails the test at once unless the response is Success. It therefore
    /// only works while the user has no second factor switched on, which is why the authenticator
    /// test signs in again only after disabling it.
    /// </summary>
    private static async Task<Guid> SignIn(string username)
    {
        var response = await BrataZo.Client.Authentication.AuthenticateUser(username, Password);
        Assert.Equal(ResponseType.Success, response.Response);
        return response.SessionIdentifier;
    }

    [Fact]
    public async Task AuthenticatorSecondFactor_SetUp_ThenAskedForAtSignIn_ThenDisabled()
    {
        await Server.SeedUser("factor@school.test");
        var session = await SignIn("factor@school.test");
        // A fresh random authenticator secret. GenerateAuthenticatorPin derives the current PIN
        // from it, both for the setup check and for sign-in.
        string secret = ZenvaFen.Security.Security.GenerateRandomAuthenticatorCode();

        // The secret is first checked against a PIN made from it, and only then saved as the
        // user's authenticator factor.
        await As(session, () => BrataZo.Client.Authentication.CheckAuthenticatorResult(secret, ZenvaFen.Security.Security.GenerateAuthenticatorPin(secret)));
        await As(session, () => BrataZo.Client.Authentication.SetTwoFactorConfig((int)TwoFactorTypes.Authenticator, secret));
        var factor = await As(session, () => BrataZo.Client.Authentication.GetSessionTwoFactorConfig());
        // With the factor on, the password alone gets TwoFactorRequired and an empty session.
        // VerifyUser rejects the malformed PIN but accepts the current one, and that verified
        // session then disables the factor.
        var asked = await BrataZo.Client.Authentication.AuthenticateUser("factor@school.test", Password);
        var wrong = await BrataZo.Client.Authentication.VerifyUser("factor@school.test", Password, "000000x");
        var verified = await BrataZo.Client.Authentication.VerifyUser("factor@school.test", Password, ZenvaFen.Security.Security.GenerateAuthenticatorPin(secret));
        Assert.Equal(ResponseType.Success, verified.Response);
        await As(verified.SessionIdentifier, () => BrataZo.Client.Authentication.DisableSessionTwoFactorConfig());

        Assert.Equal(TwoFactorTypes.Authenticator, factor.Type);
        // The configuration read back names the type but withholds the secret.
        Assert.Null(factor.Secret);
        Assert.Equal(ResponseType.TwoFactorRequired, asked.Response);
        Assert.Equal(Guid.Empty, asked.SessionIdentifier);
        Assert.Equal(ResponseType.TwoFactorIncorrect, wrong.Response);
        await SignIn("factor@school.test");
    }

    [Fact]
    public async Task SchoolsSecondFactorSettings_StoredThenRead()
    {
        var session = await Server.SignIn();

        var factors = await As(session, () => BrataZo.Client.Authentication.GetSchoolTwoFactorSettings());
        // Authenticator is set supported and required in one assignment and saved. Then only its
        // support flag is cleared and saved again, showing the two flags are stored separately.
        factors.SupportedTypes[TwoFactorTypes.Authenticator] = factors.RequiredTypes[TwoFactorTypes.Authenticator] = true;
        await As(session, () => BrataZo.Client.Schools.SetSchoolTwoFactorSettings(factors));
        var stored = await As(session, () => BrataZo.Client.Authentication.GetSchoolTwoFactorSettings());
        stored.SupportedTypes[TwoFactorTypes.Authenticator] = false;
        await As(session, () => BrataZo.Client.Schools.SetSchoolTwoFactorSettings(stored));

        // Email support stays off because it was never set, and the required flag survives the
        // second save.
        Assert.Equal(Server.SchoolId, stored.SchoolID);
        Assert.True(stored.RequiredTypes[TwoFactorTypes.Authenticator]);
        Assert.False(stored.SupportedTypes[TwoFactorTypes.Email]);
        Assert.False((await As(session, () => BrataZo.Client.Authentication.GetSchoolTwoFactorSettings())).SupportedTypes[TwoFactorTypes.Authenticator]);
    }

    [Fact]
    public async Task Passkey_SignsIn_AgainstItsChallenge()
    {
        int userId = await Server.SeedUser("passkey@school.test");
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var point = key.ExportParameters(false).Q;
        // The user handle is the user id's bytes in machine byte order. The credential id is 16
        // random bytes, later sent base64url-encoded.
        byte[] credentialId = RandomNumberGenerator.GetBytes(16), userHandle = BitConverter.GetBytes(userId);
        // The public key in COSE form: EC2 key type, ES256, curve P-256, then x and y.
        byte[] publicKey = [0xA5, 0x01, 0x02, 0x03, 0x26, 0x20, 0x01, 0x21, 0x58, 0x20, .. point.X!, 0x22, 0x58, 0x20, .. point.Y!];
        // The credential row keeps the public key as JSON of Fido2NetLib's development
        // StoredCredential. The row's CredentialId is the base64url form the assertion sends as
        // id.
        var stored = new Fido2NetLib.Development.StoredCredential { Descriptor = new PublicKeyCredentialDescriptor(credentialId), PublicKey = publicKey, UserHandle = userHandle };
        using (var auth = await AuthContext.GetContext(noRetry: true))
        {
            auth.UserFido2s.Add(new Auth.UserFido2 { UserID = userId, DeviceName = "laptop", CredentialId = Base64Url.EncodeToString(credentialId), PasswordlessPublicKey = JsonSerializer.Serialize(stored) });
            await auth.SaveChangesAsync();
        }

        // The options carry the server's challenge and relying-party id for this username. The
        // signature below is made over both.
        var options = await BrataZo.Client.Authentication.AuthenticateFido2Options("passkey@school.test");
        // WebAuthn authenticator data: SHA-256 of the relying-party id, the flags byte 0x05 (user
        // present and user verified), then a four-byte big-endian signature counter of 1.
        byte[] authenticatorData = [.. SHA256.HashData(Encoding.UTF8.GetBytes(options.RpId!)), 0x05, 0, 0, 0, 1];
        // Client data ties the assertion to this challenge and to the origin read from the setting
        // TDS_AuthenticationPath.
        byte[] clientData = JsonSerializer.SerializeToUtf8Bytes(new { type = "webauthn.get", challenge = Base64Url.EncodeToString(options.Challenge), origin = ZenvaFen.Settings.Settings.GetSetting("TDS_AuthenticationPath", "") });
        // WebAuthn signs the authenticator data followed by the SHA-256 of the client data, using
        // ES256 with a DER-encoded signature.
        byte[] signature = key.SignData([.. authenticatorData, .. SHA256.HashData(clientData)], HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
        string assertion = JsonSerializer.Serialize(new
        {
            id = Base64Url.EncodeToString(credentialId), rawId = Base64Url.EncodeToString(credentialId), type = "public-key", clientExtensionResults = new { },
            response = new { authenticatorData = Base64Url.EncodeToString(authenticatorData), clientDataJSON = Base64Url.EncodeToString(clientData), signature = Base64Url.EncodeToString(signature), userHandle = Base64Url.EncodeToString(userHandle) },
        });
        var signedIn = await BrataZo.Client.Authentication.AuthenticateUserFido2(assertion, options);
        // Replaying the identical assertion, whose counter is still 1, is refused with an
        // ApiException whose text mentions the counter.
        var replayed = await Assert.ThrowsAsync<ApiException>(() => BrataZo.Client.Authentication.AuthenticateUserFido2(assertion, options));

        Assert.Equal(ResponseType.Success, signedIn.Response);
        Assert.Equal("passkey@school.test", (await As(signedIn.SessionIdentifier, () => BrataZo.Client.Authentication.GetSessionUser())).Username);
        // The session records that it came from a passwordless sign-in.
        Assert.Equal(AuthenticationModes.Passwordless, await As(signedIn.SessionIdentifier, () => BrataZo.Client.Authentication.AuthenticationMode()));
        Assert.Contains("counter", replayed.Response, StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task Session_IsLive_UntilSignedOut()
    {
        var signedIn = await BrataZo.Client.Authentication.AuthenticateUser(Server.Username, Server.Password);
        var session = signedIn.SessionIdentifier;

        // CheckUserSession takes the authentication identifier, not the session Guid used by As.
        var live = await BrataZo.Client.Authentication.CheckUserSession(signedIn.AuthenticationIdentifier);
        var timeout = await As(session, () => BrataZo.Client.Authentication.GetSessionTimeout());
        var system = await As(session, () => BrataZo.Client.Authentication.GetAuthenticatedSystem());
        // After sign-out the check turns false, GetAuthenticatedSystem yields null and
        // GetSessionUser throws.
        await As(session, () => BrataZo.Client.Authentication.EndUserSession());

        Assert.True(live);
        // The timeout is a date string that must lie in the future while the session lives.
        Assert.True(DateTime.Parse(timeout) > DateTime.UtcNow);
        Assert.Equal(Server.DesktopSystemId, system.ID);
        Assert.False(await BrataZo.Client.Authentication.CheckUserSession(signedIn.AuthenticationIdentifier));
        Assert.Null(await As(session, () => BrataZo.Client.Authentication.GetAuthenticatedSystem()));
        // Ended where the calls read it too: the session is refused.
        await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.Authentication.GetSessionUser()));
    }

    [Fact]
    public async Task SamlIdentityProvider_Add_Get_Update_Delete()
    {
        var session = await Server.SignIn();

        // Add returns the stored providers with their new IDs. The listed copy carries the same ID
        // and is the one sent to Update.
        var added = (await As(session, () => BrataZo.Client.SSO.SAMLIPDAdd([new TDS_SAMLIdentityProvider { Login = "http://127.0.0.1/login", Logout = "http://127.0.0.1/logout", Fingerprint = "AB" }]))).Single();
        var listed = (await As(session, () => BrataZo.Client.SSO.SAMLIPDList())).Single();
        listed.Fingerprint = "CD";
        await As(session, () => BrataZo.Client.SSO.SAMLIPDUpdate([listed]));
        var read = await As(session, () => BrataZo.Client.SSO.SAMLIPDGet(listed.ID));
        await As(session, () => BrataZo.Client.SSO.SAMLIPDDelete(listed.ID));

        Assert.Equal("http://127.0.0.1/login", added.Login);
        Assert.Equal(listed.ID, added.ID);
        Assert.Equal("CD", read.Fingerprint);
        // The count reaching zero shows Delete removed the provider outright rather than recycling
        // it.
        Assert.Equal(0, await As(session, () => BrataZo.Client.SSO.SAMLIPDCount()));
    }

    [Fact]
    public async Task Users_AddedWithPassword_Updated_Digested_RecycledAndRestored()
    {
        var session = await Server.SignIn();

        // The contact lists are given as empty lists on Add. After Get they are emptied again
        // before Update.
        var added = (await As(session, () => BrataZo.Client.Users.Add([new User { Username = "added@school.test", Title = "Ms", FirstName = "Ada", LastName = "Added", Gender = "F", Password = "Added-Password-2026!", Active = true, Emails = [], Addresses = [], Numbers = [] }]))).Single();
        var user = await As(session, () => BrataZo.Client.Users.Get(added.ID));
        user.FirstName = "Adele";
        user.Emails = [];
        user.Addresses = [];
        user.Numbers = [];
        await As(session, () => BrataZo.Client.Users.Update([user]));
        var digest = (await As(session, () => BrataZo.Client.Users.Digest([added.ID]))).Single();
        // Recycle hides the user from List until Restore returns it. The snapshot taken in between
        // is compared below.
        await As(session, () => BrataZo.Client.Users.Recycle([added.ID]));
        var whileRecycled = await As(session, () => BrataZo.Client.Users.List());
        await As(session, () => BrataZo.Client.Users.Restore([added.ID]));

        // The password given at Add works straight away for a password sign-in.
        Assert.Equal(ResponseType.Success, (await BrataZo.Client.Authentication.AuthenticateUser("added@school.test", "Added-Password-2026!")).Response);
        Assert.Equal("Adele", (await As(session, () => BrataZo.Client.Users.Get(added.ID))).FirstName);
        Assert.Equal("added@school.test", digest.Username);
        Assert.True(await As(session, () => BrataZo.Client.Users.UsernameInUse("added@school.test", Server.UserId)));
        Assert.DoesNotContain(whileRecycled, u => u.ID == added.ID);
        Assert.Contains(await As(session, () => BrataZo.Client.Users.List()), u => u.ID == added.ID);
    }

    [Fact]
    public async Task Users_TwoUpdatedInOneBatch_EachKeepingTheirUsername()
    {
        var session = await Server.SignIn();
        User New(string name) => new() { Username = name, Title = "Mr", FirstName = "Bo", LastName = "Batch", Gender = "M", Password = "Batch-Password-2026!", Active = true, Emails = [], Addresses = [], Numbers = [] };
        // Two users are added in one call. Each is fetched and renamed, and both go back together
        // in a single Update.
        var added = await As(session, () => BrataZo.Client.Users.Add([New("batch1@school.test"), New("batch2@school.test")]));
        var users = new List<User>();
        foreach (var one in added)
        {
            var user = await As(session, () => BrataZo.Client.Users.Get(one.ID));
            (user.FirstName, user.Emails, user.Addresses, user.Numbers) = ("Bob", [], [], []);
            users.Add(user);
        }

        await As(session, () => BrataZo.Client.Users.Update(users));

        // Each row is read back on its own, so the batch update must have reached both users and
        // not just one.
        foreach (var one in added)
            Assert.Equal("Bob", (await As(session, () => BrataZo.Client.Users.Get(one.ID))).FirstName);
    }

    [Fact]
    public async Task User_WhoseSchoolRecordFailsToSave_LeavesNoAccount()
    {
        var session = await Server.SignIn();
        User New(string name, string title) => new() { Username = name, Title = title, FirstName = "Al", LastName = "Added", Gender = "M", Password = "Added-Password-2026!", Active = true, Emails = [], Addresses = [], Numbers = [] };

        // A title longer than the school database keeps (the sign-in database keeps it whole).
        await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.Users.Add([New("failed@school.test", "Associate Professor")])));

        // The sign-in database is queried directly. No user row with the rejected username may be
        // left behind by the failed Add.
        using var auth = await AuthContext.GetContext(noRetry: true);
        Assert.False(await auth.Users.AnyAsync(u => u.Username == "failed@school.test"));
    }

    [Fact]
    public async Task Users_SentTheirActivations_EachByEmail_WithTheirOwnLink()
    {
        var session = await Server.SignIn();
        var ids = new List<long>();
        // Each user is added in its own call with one primary email equal to its username. Those
        // addresses are the recipients matched below.
        foreach (string name in new[] { "activate1@school.test", "activate2@school.test" })
            ids.Add((await As(session, () => BrataZo.Client.Users.Add([new User { Username = name, Title = "Ms", FirstName = "Ada", LastName = "Activated", Gender = "F", Password = "Activate-Password-2026!", Active = true, Emails = [new EmailAddress { Address = name, Primary = true }], Addresses = [], Numbers = [] }]))).Single().ID);

        // One call sends activations for both ids.
        await As(session, () => BrataZo.Client.Users.SendActivations(ids));

        // The e-mails as stored for the worker to send, in the messaging database (here the primary one).
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // Recipients are matched by target prefix and ordered by target, so the two messages can
        // be compared by position.
        var mails = await db.Messaging_Recipients.Where(r => r.CustomTarget.StartsWith("activate")).OrderBy(r => r.CustomTarget).Select(r => new { r.CustomTarget, r.Message.Content }).ToArrayAsync();
        Assert.Equal(["activate1@school.test", "activate2@school.test"], mails.Select(m => m.CustomTarget));
        // Each body holds an /Activate/ link ending in a 36-character GUID of uppercase hex and
        // dashes. The two bodies differ, so each user gets a distinct link.
        Assert.All(mails, m => Assert.Matches("/Activate/[0-9A-F-]{36}", m.Content));
        Assert.NotEqual(mails[0].Content, mails[1].Content);
    }

    [Fact]
    public async Task Password_CheckedAgainstTheSchoolsRules_ThenChanged()
    {
        await Server.SeedUser("password@school.test");
        var session = await SignIn("password@school.test");

        // ValidatePassword returns the list of broken rules, so an empty result means the password
        // is acceptable under the school's rules.
        var weak = await As(session, () => BrataZo.Client.Authentication.ValidatePassword(Package("abc")));
        var strong = await As(session, () => BrataZo.Client.Authentication.ValidatePassword(Package("Much-Stronger-Pass-2026")));
        // This variant also takes the username and first and last names. It finds at least one
        // fault with a password made from those names.
        var named = await As(session, () => BrataZo.Client.Security.ValidatePassword("Sam-Seeded-22", "password@school.test", "Sam", "Seeded"));
        // UpdatePassword takes the same package as ValidatePassword. The new password must then
        // work for a fresh sign-in.
        await As(session, () => BrataZo.Client.Authentication.UpdatePassword(Package("Much-Stronger-Pass-2026")));

        Assert.NotEmpty(weak);
        Assert.Empty(strong);
        Assert.NotEmpty(named);
        var signedIn = await BrataZo.Client.Authentication.AuthenticateUser("password@school.test", "Much-Stronger-Pass-2026");
        Assert.Equal(ResponseType.Success, signedIn.Response);
    }

    /// <summary>
    /// The package carries the candidate password in its Fields map under the key password.
    /// </summary>
    private static PasswordValidationPackage Package(string password) => new() { Fields = { ["password"] = password } };

    [Fact]
    public async Task UserGroup_Added_Assigned_Recycled_Restored_Deleted()
    {
        int userId = await Server.SeedUser("grouped@school.test");
        var session = await Server.SignIn();

        // The seeded user is assigned to the new group and then given an empty group list before
        // the group is recycled.
        var group = (await As(session, () => BrataZo.Client.UserGroups.Add([new BrataZo.Services.TDS_UserGroup { GroupName = "Timetablers" }]))).Single();
        await As(session, () => BrataZo.Client.UserGroups.AssignUserTo(userId, [group.Id]));
        var memberOf = await As(session, () => BrataZo.Client.UserGroups.ListIdsForUser(userId));
        await As(session, () => BrataZo.Client.UserGroups.AssignUserTo(userId, []));
        await As(session, () => BrataZo.Client.UserGroups.Recycle(group.Id));
        // The recycled and live lists are read while the group is recycled, before Restore.
        var recycled = await As(session, () => BrataZo.Client.UserGroups.ListRecycled());
        var live = await As(session, () => BrataZo.Client.UserGroups.List());
        await As(session, () => BrataZo.Client.UserGroups.Restore(group.Id));
        await As(session, () => BrataZo.Client.UserGroups.Delete(group.Id));

        Assert.Equal([group.Id], memberOf);
        Assert.Contains(recycled, g => g.Id == group.Id);
        Assert.DoesNotContain(live, g => g.Id == group.Id);
        // Deleting a group recycles it again.
        Assert.DoesNotContain(await As(session, () => BrataZo.Client.UserGroups.List()), g => g.Id == group.Id);
        Assert.Contains(await As(session, () => BrataZo.Client.UserGroups.ListRecycled()), g => g.Id == group.Id);
    }

    [Fact]
    public async Task UserRole_Members_CappedByTheLicenceCount()
    {
        int first = await Server.SeedUser("role1@school.test"), second = await Server.SeedUser("role2@school.test");
        var now = DateTime.UtcNow;
        var role = new Primary.UserRole { SchoolID = Server.SchoolId, Name = "Organisers", Description = "Daily organisers", Order = 1 };
        // An expired subscription licensing one user: it lets no one in, and caps the role at one member.
        var licence = new Primary.ProductSubscription { SchoolID = Server.SchoolId, ClientSystemID = Server.DesktopSystemId, ExpiryDate = now.AddDays(-1), LicenceCount = 1, CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // Role and licence are written straight into the school database.
        db.UserRoles.Add(role);
        db.ProductSubscriptions.Add(licence);
        await db.SaveChangesAsync();
        // The role's app link needs role.ID, which the first save fills in.
        db.UserRole_Apps.Add(new Primary.UserRole_App { UserRoleID = role.ID, ClientSystemID = Server.DesktopSystemId });
        await db.SaveChangesAsync();
        var session = await Server.SignIn();
        try
        {
            var organisers = (await As(session, () => BrataZo.Client.UserRoles.List())).Single(r => r.ID == role.ID);
            // One member fits the licence count of one. The second Update, with two members,
            // exceeds it and throws.
            organisers.Users = [first];
            await As(session, () => BrataZo.Client.UserRoles.Update(organisers));
            organisers.Users = [first, second];
            var overLicence = await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.UserRoles.Update(organisers)));

            Assert.Contains("exceed your licensed number of users", overLicence.Response);
            // The refused update changed nothing: the role still lists only the first member.
            Assert.Equal([first], (await As(session, () => BrataZo.Client.UserRoles.List())).Single(r => r.ID == role.ID).Users);
        }
        finally
        {
            // The licence row is removed even when an assertion fails, so it does not outlive this
            // test.
            db.ProductSubscriptions.Remove(licence);
            await db.SaveChangesAsync();
        }
    }

    [Fact]
    public async Task Schools_ListedAndRead_AndAMigrationScheduledThenCancelled()
    {
        var session = await Server.SignIn();

        var schools = await As(session, () => BrataZo.Client.Schools.List());
        var school = await As(session, () => BrataZo.Client.Schools.GetByID(Server.SchoolId));
        // A migration is scheduled a day ahead, read back unfinished, then cancelled. After that
        // GetMigration returns null.
        await As(session, () => BrataZo.Client.Schools.Migrate(new MigrationOptions { NotBefore = DateTime.UtcNow.AddDays(1) }));
        var migration = await As(session, () => BrataZo.Client.Schools.GetMigration());
        await As(session, () => BrataZo.Client.Schools.CancelMigration());

        // The school user sees exactly one school, the seeded one, and Count agrees.
        Assert.Equal(Server.SchoolId, Assert.Single(schools).ID);
        Assert.Equal(1, await As(session, () => BrataZo.Client.Schools.Count()));
        Assert.Equal("Test School", school.Name);
        Assert.Equal(Server.SchoolId, migration.SchoolID);
        Assert.Null(migration.Completed);
        Assert.Null(await As(session, () => BrataZo.Client.Schools.GetMigration()));
    }

    [Fact]
    public async Task School_AddedByAnAdmin_WithADatabaseOfItsOwn()
    {
        // An admin adds the school. The name of the school's new database is then read from the
        // sign-in database's Schools row.
        await Server.SeedUser("schools@school.test", admin: true);
        var session = await SignIn("schools@school.test");
        string prefix = Server.SchoolDatabase + "_added_";
        await WithAddedSchoolDatabases(prefix, async () =>
        {
            var added = (await As(session, () => BrataZo.Client.Schools.Add([new TDS_School { Name = "Added School", Key = "added" }]))).Single();
            var listed = await As(session, () => BrataZo.Client.Schools.List());
            string database;
            using (var auth = await AuthContext.GetContext(noRetry: true))
                database = (await auth.Schools.SingleAsync(s => s.SchoolID == added.ID)).Database;
            using var db = new TDSContext(database, noRetry: true);

            // The new database is named under this test's prefix. It holds the school row and a
            // folder named Published Timetables.
            Assert.StartsWith(prefix, database);
            Assert.Contains(listed, s => s.ID == added.ID && s.Name == "Added School");
            Assert.Equal(listed.Count, await As(session, () => BrataZo.Client.Schools.Count()));
            Assert.Equal("Added School", (await db.Schools.SingleAsync(s => s.ID == added.ID)).Name);
            Assert.Contains("Published Timetables", await db.Folders.Where(f => f.SchoolID == added.ID).Select(f => f.Name).ToArrayAsync());
        });
    }

    /// <summary>
    /// Runs the body with the setting DatabasePrefix naming the databases of the schools it adds: under this run's
    /// prefix, dropped after.
    /// </summary>
    internal static async Task WithAddedSchoolDatabases(string prefix, Func<Task> body)
    {
        var settings = ZenvaFen.Settings.Settings.GetSection("CALLANIX")!;
        settings["DatabasePrefix"] = prefix;
        // This context is only used for its connection, to list the databases to drop.
        using var school = new TDSContext(Server.SchoolDatabase, noRetry: true);
        try
        {
            await body();
        }
        finally
        {
            // The prefix is cleared and the databases dropped even when the body throws. The LIKE
            // pattern is the prefix followed by %, and any underscore in the prefix also matches
            // any single character.
            settings["DatabasePrefix"] = null;
            // The column is aliased Value because EF Core's SqlQueryRaw maps a scalar result from
            // a column of that name.
            foreach (var name in await school.Database.SqlQueryRaw<string>("SELECT datname AS \"Value\" FROM pg_database WHERE datname LIKE {0}", prefix + "%").ToArrayAsync())
                Server.Drop(name);
        }
    }

    [Fact]
    public async Task UserSet_ReadWithItsRequestor()
    {
        int userId = await Server.SeedUser("inset@school.test");
        var setId = Guid.NewGuid();
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            // A set created by Server.UserId with one member. GetUserSet lists that member, and
            // GetUserSetRequestor returns the creator.
            db.UserSets.Add(new Primary.UserSet { SetID = setId, SchoolID = Server.SchoolId, CreatedBy = Server.UserId, CreatedOn = DateTime.UtcNow });
            db.UserSetMemberships.Add(new Primary.UserSetMembership { SetID = setId, UserID = userId });
            await db.SaveChangesAsync();
        }
        var session = await Server.SignIn();

        var members = await As(session, () => BrataZo.Client.UserSets.GetUserSet(setId));
        var requestor = await As(session, () => BrataZo.Client.UserSets.GetUserSetRequestor(setId));

        Assert.Equal(userId, Assert.Single(members).ID);
        Assert.Equal(Server.UserId, requestor.ID);
    }

    [Fact]
    public async Task UserSet_Refused_LeavesTheOtherUsersOfAnOverlappingSet()
    {
        int refused = await Server.SeedUser("refused@school.test"), waiting = await Server.SeedUser("waiting@school.test");
        Guid setId = Guid.NewGuid(), otherId = Guid.NewGuid();
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            db.UserSets.Add(new Primary.UserSet { SetID = setId, SchoolID = Server.SchoolId, CreatedBy = Server.UserId, CreatedOn = DateTime.UtcNow });
            db.UserSets.Add(new Primary.UserSet { SetID = otherId, SchoolID = Server.SchoolId, CreatedBy = Server.UserId, CreatedOn = DateTime.UtcNow });
            // The refused user belongs to both sets, the waiting user only to the other one.
            db.UserSetMemberships.Add(new Primary.UserSetMembership { SetID = setId, UserID = refused });
            db.UserSetMemberships.Add(new Primary.UserSetMembership { SetID = otherId, UserID = refused });
            db.UserSetMemberships.Add(new Primary.UserSetMembership { SetID = otherId, UserID = waiting });
            await db.SaveChangesAsync();
        }
        var session = await Server.SignIn();

        // Passing false refuses the set.
        await As(session, () => BrataZo.Client.UserSets.ActionUserSet(setId, false));

        // The refused user is also gone from the overlapping set, while the waiting user stays as
        // its only member.
        Assert.Equal(waiting, Assert.Single(await As(session, () => BrataZo.Client.UserSets.GetUserSet(otherId))).ID);
    }

    [Fact]
    public async Task ClientSystemMembership_GivesNoAccess_WithoutAProductSubscription()
    {
        int userId = await Server.SeedUser("member@school.test");
        var session = await Server.SignIn();

        // Membership alone gives no access: with no product subscription, the member's access
        // check returns NoSubscription.
        await As(session, () => BrataZo.Client.ClientSystems.SetClientSystemMemberships(Server.DesktopSystemId, [userId]));
        var members = await As(session, () => BrataZo.Client.ClientSystems.GetClientSystemMemberships(Server.DesktopSystemId));
        var selected = await As(session, () => BrataZo.Client.ClientSystems.GetSelectClientSystemMemberships([Server.DesktopSystemId]));
        var system = await As(session, () => BrataZo.Client.ClientSystems.Get(Server.DesktopSystemId));
        var memberSession = await SignIn("member@school.test");
        var access = await As(memberSession, () => BrataZo.Client.Schools.GetSchoolSubscriptionAccess(Server.SchoolId));

        Assert.Equal([userId], members);
        // GetSelectClientSystemMemberships keys its result by the system id written as a string.
        Assert.Equal([userId], selected[Server.DesktopSystemId.ToString()]);
        Assert.Equal("Desktop Client V10", system.Name);
        Assert.Equal(ClientSystemData.SchoolAppAccessResponse.NoSubscription, access);
    }

    [Fact]
    public async Task ClientSystem_AddedForTheSchool_IsNotShared_AndTheSeededSystemsAre()
    {
        var session = await Server.SignIn();
        // New returns a blank client system, which is named and then added.
        var fresh = await As(session, () => BrataZo.Client.ClientSystems.New());
        (fresh.Name, fresh.Description) = ("School App", "The school's own");

        var added = (await As(session, () => BrataZo.Client.ClientSystems.Add([fresh]))).Single();
        using var auth = await AuthContext.GetContext(noRetry: true);
        // Shared is read from the sign-in database: false for the school's own system, true for
        // the seeded desktop system. The added system is deleted after the read.
        var applications = await auth.Applications.Where(a => a.ApplicationID == added.ID || a.ApplicationID == Server.DesktopSystemId).ToDictionaryAsync(a => a.ApplicationID, a => a.Shared);
        await As(session, () => BrataZo.Client.ClientSystems.Delete([added.ID]));

        Assert.False(applications[added.ID]);
        Assert.True(applications[Server.DesktopSystemId]);
    }

    [Fact]
    public async Task ExpiredProductSubscription_AddedByAnAdmin_KeepsTheDesktopLicenceShut()
    {
        int userId = await Server.SeedUser("expired@school.test");
        await Server.SeedUser("licences@school.test", admin: true);
        var session = await SignIn("licences@school.test");
        // The seeded user is made a desktop member before any subscription is added.
        await As(session, () => BrataZo.Client.ClientSystems.SetClientSystemMemberships(Server.DesktopSystemId, [userId]));

        var subscription = await As(session, () => BrataZo.Client.ProductSubscriptions.New(Server.DesktopSystemId));
        subscription.ExpiryDate = DateTimeOffset.UtcNow.AddDays(-1);
        // A plain school user may not add subscriptions. The refusal names ProductSubscription 0,
        // the unsaved record.
        var bySchoolUser = await Assert.ThrowsAsync<ApiException>(() => As(Server.SignIn().Result, () => BrataZo.Client.ProductSubscriptions.Add([subscription])));
        var added = (await As(session, () => BrataZo.Client.ProductSubscriptions.Add([subscription]))).Single();
        var read = await As(session, () => BrataZo.Client.ProductSubscriptions.Get(added.Id));
        // Even with the subscription present, its past expiry leaves the member with
        // NoSubscription.
        var access = await As(await SignIn("expired@school.test"), () => BrataZo.Client.Schools.GetSchoolSubscriptionAccess(Server.SchoolId));
        // Recycle hides the subscription from List, and Delete then removes it.
        await As(session, () => BrataZo.Client.ProductSubscriptions.Recycle(added.Id));
        var afterRecycle = await As(session, () => BrataZo.Client.ProductSubscriptions.List());
        await As(session, () => BrataZo.Client.ProductSubscriptions.Delete(added.Id));

        Assert.Contains("You do not have access to ProductSubscription 0", bySchoolUser.Response);
        Assert.Equal(Server.DesktopSystemId, read.ClientSystemID);
        Assert.True(read.ExpiryDate < DateTimeOffset.UtcNow);
        Assert.Equal(ClientSystemData.SchoolAppAccessResponse.NoSubscription, access);
        Assert.DoesNotContain(afterRecycle, s => s.Id == added.Id);
    }

    [Fact]
    public async Task ChangeLogSubscription_Added_Read_Deleted()
    {
        var session = await Server.SignIn();
        // Change-log subscriptions are reached through a SubscriptionsClient from ServicesClient,
        // not through BrataZo.Client.
        using var client = new ServicesClient<SubscriptionsClient>();
        var subscriptions = client.GetClient();

        // A new subscription for data type 1 has no change entries to read yet. Deleting it brings
        // the count back to zero.
        var added = (await As(session, () => subscriptions.Subscriptions_AddAsync([new Subscription { DataType = 1 }]))).Single();
        var listed = await As(session, () => subscriptions.Subscriptions_ListAsync());
        var entries = await As(session, () => subscriptions.Subscriptions_ReadAsync(added.ID));
        await As(session, () => subscriptions.Subscriptions_DeleteAsync(added.ID));

        Assert.Contains(listed, s => s.ID == added.ID && s.DataType == 1);
        Assert.Empty(entries);
        Assert.Equal(0, await As(session, () => subscriptions.Subscriptions_CountAsync()));
    }

    [Fact]
    public async Task SettingsAndPreferences_Written_Read_Removed_AndAttributesRead()
    {
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            // An int16 attribute stored as the text 12. GetAttributeInteger returns it as a
            // number, and returns 0 for a name that has no row.
            db.SchoolAttributes.Add(new Primary.SchoolAttribute { SchoolID = Server.SchoolId, Name = "RoomLimit", Type = "int16", Value = "12", CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow });
            await db.SaveChangesAsync();
        }
        var session = await Server.SignIn();

        await As(session, () => BrataZo.Client.Settings.AddAllSettings(new Dictionary<string, string> { ["WeekStart"] = "Monday", ["Theme"] = "Dark" }));
        // Stored encrypted: GetAllSettings shows a different value, and GetSettingWithDecrypt
        // gives back the original.
        await As(session, () => BrataZo.Client.Settings.AddSettingWithEncrypt("ApiSecret", "s3cret"));
        await As(session, () => BrataZo.Client.Settings.AddAllPreferences(new Dictionary<string, string> { ["Zoom"] = "2" }));
        var all = await As(session, () => BrataZo.Client.Settings.GetAllSettings());
        var secret = await As(session, () => BrataZo.Client.Settings.GetSettingWithDecrypt("ApiSecret"));
        var zoom = await As(session, () => BrataZo.Client.Settings.GetPreference("Zoom"));
        // Removing one setting and the only preference leaves WeekStart and empties the
        // preferences.
        await As(session, () => BrataZo.Client.Settings.RemoveSetting("Theme"));
        await As(session, () => BrataZo.Client.Settings.RemovePreference("Zoom"));

        Assert.Equal("Monday", all["WeekStart"]);
        Assert.NotEqual("s3cret", all["ApiSecret"]);
        Assert.Equal("s3cret", secret);
        Assert.Equal("2", zoom);
        Assert.DoesNotContain("Theme", await As(session, () => BrataZo.Client.Settings.GetAllSettings()));
        Assert.Empty(await As(session, () => BrataZo.Client.Settings.GetAllPreferences()));
        Assert.Equal(12, await As(session, () => BrataZo.Client.Attributes.GetAttributeInteger("RoomLimit")));
        Assert.Equal(0, await As(session, () => BrataZo.Client.Attributes.GetAttributeInteger("NoSuchAttribute")));
    }

    [Fact]
    public async Task SchoolsOwnAzureStorage_Validated()
    {
        var session = await Server.SignIn();

        // The school's own storage connection string, kept as an encrypted setting, validates. An
        // account pointed at a closed local port does not.
        var connection = await As(session, () => BrataZo.Client.Settings.GetSettingWithDecrypt("CustomAzureStorageConStr"));

        Assert.True(await As(session, () => BrataZo.Client.Azure.ValidateCustomAzureStorage(connection)));
        Assert.False(await As(session, () => BrataZo.Client.Azure.ValidateCustomAzureStorage("DefaultEndpointsProtocol=http;AccountName=none;AccountKey=bm9uZQ==;BlobEndpoint=http://127.0.0.1:9/none")));
    }

    [Fact]
    public async Task SignIn_ShowsInTheAccessLogAndLoginActivity()
    {
        var session = await Server.SignIn();

        var count = await As(session, () => BrataZo.Client.AcessLogs.GetAccessLogCount());
        // A single page of 500 is expected to hold every entry the count reports.
        var logs = await As(session, () => BrataZo.Client.AcessLogs.GetAccessLogList(1, 500));
        var logins = await As(session, () => BrataZo.Client.Activity.GetActivityLogins());
        var summary = await As(session, () => BrataZo.Client.Activity.GetActivitySummary());

        Assert.Equal(count, logs.Count);
        Assert.Contains(logs, l => l.User == Server.Username && l.Status == "Success");
        // Login activity is broken down by client system name and by state.
        Assert.True(logins.ClientSystems["Desktop Client V10"] > 0);
        Assert.Contains(summary, s => s.UserID == Server.UserId);
        await Server.SeedUser("activity@school.test", admin: true);
        // The admin-only view must count more successful logins than the figure the school user
        // read earlier. The school user calling it gets an ApiException.
        var allSchools = await As(await SignIn("activity@school.test"), () => BrataZo.Client.Activity.GetActivityLogins_Admin());
        Assert.True(allSchools.States["Success"] > logins.States["Success"]);
        await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.Activity.GetActivityLogins_Admin()));
    }

    [Fact]
    public async Task Geography_CountriesAndStatesRead()
    {
        int countryId;
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            var country = new Primary.Country { Name = "Testland", Code = 99 };
            // The country is saved first so its generated ID can be given to the state.
            db.Countries.Add(country);
            await db.SaveChangesAsync();
            db.States.Add(new Primary.State { CountryID = country.ID, Name = "North Test" });
            await db.SaveChangesAsync();
            countryId = country.ID;
        }
        var session = await Server.SignIn();

        var states = await As(session, () => BrataZo.Client.Geography.GetStateList(countryId));

        Assert.Equal("Testland", await As(session, () => BrataZo.Client.Geography.GetCountryName(countryId)));
        Assert.Equal(99, await As(session, () => BrataZo.Client.Geography.GetCountryCode(countryId)));
        Assert.Equal("North Test", Assert.Single(states).Name);
        Assert.Equal("North Test", await As(session, () => BrataZo.Client.Geography.GetStateName(states.Single().ID)));
        Assert.Contains(await As(session, () => BrataZo.Client.Geography.GetCountryList()), c => c.ID == countryId);
    }

    [Fact]
    public async Task MaintenanceMessage_AddedBySupport_Updated_Recycled_Deleted()
    {
        // Maintenance messages are managed by an admin. The message is added, then flagged to
        // disable access through Update.
        await Server.SeedUser("admin@school.test", admin: true);
        var session = await SignIn("admin@school.test");

        var message = await As(session, () => BrataZo.Client.MaintenanceMessage.New());
        message.Message = "Upgrade tonight";
        var added = (await As(session, () => BrataZo.Client.MaintenanceMessage.Add([message]))).Single();
        added.DisableAccess = true;
        await As(session, () => BrataZo.Client.MaintenanceMessage.Update([added]));
        var read = await As(session, () => BrataZo.Client.MaintenanceMessage.Get(added.ID));
        await As(session, () => BrataZo.Client.MaintenanceMessage.Recycle(added.ID));
        var whileRecycled = await As(session, () => BrataZo.Client.MaintenanceMessage.List());
        await As(session, () => BrataZo.Client.MaintenanceMessage.Delete(added.ID));

        Assert.Equal("Upgrade tonight", read.Message);
        Assert.True(read.DisableAccess);
        Assert.DoesNotContain(whileRecycled, m => m.ID == added.ID);
        // After Delete, Get returns null rather than throwing.
        Assert.Null(await As(session, () => BrataZo.Client.MaintenanceMessage.Get(added.ID)));
    }

    [Fact]
    public async Task AnotherSchoolsUserGroup_IsRefused_AndMaintenanceMessagesToNonSupportUsers()
    {
        int groupId;
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            // A group owned by the next school id, written straight to the database so the
            // signed-in school does not own it.
            var group = new Primary.UserGroup { SchoolID = Server.SchoolId + 1, GroupName = "Theirs" };
            db.UserGroups.Add(group);
            await db.SaveChangesAsync();
            groupId = group.ID;
        }
        var session = await Server.SignIn();

        var theirs = await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.UserGroups.Get(groupId)));
        // A plain school user may not add maintenance messages.
        var message = await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.MaintenanceMessage.Add([new Primary.MaintenanceMessage { Message = "Not mine to say" }])));

        Assert.Contains($"You do not have access to the user group {groupId}", theirs.Response);
        Assert.Contains("You do not have access to the requested content", message.Response);
    }

    [Fact]
    public async Task AddedSchoolsUser_SignsInWithTheDesktopToken_AndItsSessionWorks()
    {
        // The seeded admin, whom every new school database holds, adds the school and, having chosen it, its user.
        var admin = await Server.SignIn(Server.AdminUsername, Server.AdminPassword);
        await WithAddedSchoolDatabases(Server.SchoolDatabase + "_signin_", async () =>
        {
            // The admin switches to the new school before adding the user, and the user's session
            // then reports that school.
            var added = (await As(admin, () => BrataZo.Client.Schools.Add([new TDS_School { Name = "Own School", Key = "own" }]))).Single();
            await As(admin, () => BrataZo.Client.Authentication.SetAuthenticatedSchool(added.ID));
            await As(admin, () => BrataZo.Client.Users.Add([new User { Username = "own@school.test", Title = "Mr", FirstName = "Otto", LastName = "Own", Gender = "M", Password = "Own-Password-2026!", Active = true, Emails = [], Addresses = [], Numbers = [] }]));

            // The clients sign in with the desktop app's token, which the new school's database does not hold.
            var session = await Server.SignIn("own@school.test", "Own-Password-2026!");

            // The new user's session reads back its username, the new school and the seeded
            // desktop system.
            Assert.Equal("own@school.test", (await As(session, () => BrataZo.Client.Authentication.GetSessionUser())).Username);
            Assert.Equal(added.ID, (await As(session, () => BrataZo.Client.Authentication.GetCurrentUserSchool())).ID);
            Assert.Equal(Server.DesktopSystemId, (await As(session, () => BrataZo.Client.Authentication.GetAuthenticatedSystem())).ID);
        });
    }

    [Fact]
    public async Task OrganisationUnit_RenamedByAnAdministrator()
    {
        await Server.SeedUser("units@school.test", admin: true);
        var session = await SignIn("units@school.test");
        // The unit type comes from the server's Types list and is parsed by name into
        // OrganisationUnitType.
        string type = (await As(session, () => BrataZo.Client.OrganisationUnits.Types())).First();
        var unit = Assert.Single(await As(session, () => BrataZo.Client.OrganisationUnits.Add([new Primary.OrganisationUnit { Name = "Senior school", Type = Enum.Parse<Primary.OrganisationUnitType>(type) }])));

        unit.Name = "Senior campus";
        await As(session, () => BrataZo.Client.OrganisationUnits.Update([unit]));

        // The renamed unit is found in List by its ID with the new name.
        Assert.Contains(await As(session, () => BrataZo.Client.OrganisationUnits.List()), u => u.ID == unit.ID && u.Name == "Senior campus");
    }
}
