/*
 * Runs the authentication client calls end to end against the shared "Server" collection fixture.
 * Each test signs in through Server and then makes further client calls under that session through
 * As, which runs a call inside CallContext's auth context for a given token. The tests cover
 * reading the session's user, school and permissions, choosing a school, refusal for an unknown
 * token, signing in again, and how failed password attempts are cleared or lock an account. The
 * lockout test changes a shared settings section, so it puts the setting back in a finally block.
 */
using BrataZo.Services;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Services.Tests;

/// <summary>
/// Signing in and choosing a school, as the desktop app's start, sign-in and school list (006 App.CheckSession,
/// AuthenticationWindow, SchoolList) call them.
/// </summary>
[Collection("Server")]
public class SignInTests
{
    /// <summary>
    /// Runs the call under the given session token; the token need not belong to a real session, as
    /// the unknown-token test shows.
    /// </summary>
    private static Task<T> As<T>(Guid session, Func<Task<T>> call) => CallContext.CallInAuthContext(session, call);

    [Fact]
    public async Task SignIn_ThenReadSessionUserAndSchool()
    {
        var session = await Server.SignIn();

        var user = await As(session, () => BrataZo.Client.Authentication.GetSessionUser());
        var school = await As(session, () => BrataZo.Client.Authentication.GetCurrentUserSchool());
        var permissions = await As(session, () => BrataZo.Client.Authentication.GetPermissionSet());

        Assert.NotNull(permissions);
        Assert.Equal(Server.Username, user.Username);
        Assert.Equal(Server.SchoolId, school.ID);
    }

    [Fact]
    public async Task SeededAdmin_SignsIn_AsSystemAdmin()
    {
        // The server's start made both databases on fresh names (the fixture drops them first), seeded by 005's Initialise.
        var session = await Server.SignIn(Server.AdminUsername, Server.AdminPassword);

        var permissions = await As(session, () => BrataZo.Client.Authentication.GetPermissionSet());

        Assert.True(permissions.IsSystemAdmin);
    }

    [Fact]
    public async Task ListSchools_ThenChooseOne()
    {
        var session = await Server.SignIn();

        var schools = await As(session, () => BrataZo.Client.Schools.ListForUser());
        // This goes straight through CallInAuthContext rather than As, because As needs a call
        // that returns Task<T>; Single() also fails the test unless the user sees exactly one
        // school.
        await CallContext.CallInAuthContext(session, () => BrataZo.Client.Authentication.SetAuthenticatedSchool(schools.Single().Id));
        var school = await As(session, () => BrataZo.Client.Authentication.GetCurrentUserSchool());

        Assert.Equal(Server.SchoolId, school.ID);
    }

    [Fact]
    public async Task WrongPassword_OpensNoSession()
    {
        var response = await BrataZo.Client.Authentication.AuthenticateUser(Server.Username, "not the password");

        Assert.Equal(ResponseType.IncorrectUsernamePassword, response.Response);
        // A failed sign-in gives Guid.Empty as its session identifier, so no usable token comes
        // back.
        Assert.Equal(Guid.Empty, response.SessionIdentifier);
    }

    [Fact]
    public async Task UnknownToken_HasNoSchool_AndIsRefusedUserAndSchoolData()
    {
        var token = Guid.NewGuid();

        // For an unknown token, the school lookup gives null, while the user and group reads throw
        // ApiException whose response text names the access that was refused.
        Assert.Null(await As(token, () => BrataZo.Client.Authentication.GetCurrentUserSchool()));
        var user = await Assert.ThrowsAsync<ApiException>(() => As(token, () => BrataZo.Client.Authentication.GetSessionUser()));
        var groups = await Assert.ThrowsAsync<ApiException>(() => As(token, () => BrataZo.Client.TimetablesGroups.ArchiveGroup_List()));
        Assert.Contains("You do not have access to the user", user.Response);
        Assert.Contains("You do not have access to the school", groups.Response);
    }

    [Fact]
    public async Task SignIn_WithASessionSet_IsForThatSessionsSystem()
    {
        var session = await Server.SignIn();

        // The second sign-in is made while a session is already set in the call context, and the
        // identifier it returns is checked against Server.DesktopSystemId.
        var again = await As(session, () => BrataZo.Client.Authentication.AuthenticateUser(Server.Username, Server.Password));

        Assert.Equal(ResponseType.Success, again.Response);
        Assert.Equal(Server.DesktopSystemId, (await As(again.SessionIdentifier, () => BrataZo.Client.Authentication.GetAuthenticatedSystem())).ID);
    }

    [Fact]
    public async Task SignIn_ClearsTheFailedAttempts()
    {
        // A user of its own, so the failed-attempt count starts from none and other tests'
        // sign-ins cannot change it.
        await Server.SeedUser("attempts@school.test");

        // Four wrong passwords between good sign-ins, twice: never five in a row.
        for (int round = 0; round < 2; round++)
        {
            for (int attempt = 0; attempt < 4; attempt++)
                await BrataZo.Client.Authentication.AuthenticateUser("attempts@school.test", "not the password");
            // Each round is four failures and then a success; the second success is expected only
            // if the first one reset the count, since otherwise the failures would run to eight.
            Assert.Equal(ResponseType.Success, (await BrataZo.Client.Authentication.AuthenticateUser("attempts@school.test", Server.Password)).Response);
        }
    }

    [Fact]
    public async Task FifthWrongPassword_AtTheLockThreshold_Locks_AndMakesTheRecoveryEmail()
    {
        // A user of its own, because this test sets its timeout counter directly and then locks
        // the account.
        int userId = await Server.SeedUser("locked@school.test");
        // The timeouts have reached the lock threshold (the defaults': 2^5 × 0.5 minutes), the last one over.
        using (var auth = await AuthContext.GetContext(noRetry: true))
        {
            (await auth.Users.SingleAsync(u => u.UserID == userId)).TimeoutApplied = 16;
            await auth.SaveChangesAsync();
        }

        // Without a system token, as 006 ships: the sign-in call has no session database.
        var settings = ZenvaFen.Settings.Settings.GetSection("CALLANIX")!;
        settings["SystemToken"] = "";
        AuthenticationResponse fifth;
        try
        {
            for (int attempt = 0; attempt < 4; attempt++)
                await BrataZo.Client.Authentication.AuthenticateUser("locked@school.test", "not the password");
            // Only the fifth failure's response is kept; the four before it only raise the
            // failed-attempt count.
            fifth = await BrataZo.Client.Authentication.AuthenticateUser("locked@school.test", "not the password");
        }
        finally
        {
            // Putting the token back in finally keeps later tests in the collection, which share
            // these settings, signing in with the system token even if a call above throws.
            settings["SystemToken"] = Server.SystemToken.ToString();
        }

        Assert.Equal(ResponseType.Locked, fifth.Response);
        // The recovery e-mail as stored for the worker to send, in the messaging database (here the primary one).
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // The recovery link is matched by its path and a 36-character GUID-shaped token;
        // SingleAsync fails unless exactly one recipient row was stored for this address.
        Assert.Matches("/Recover/[0-9A-F-]{36}", await db.Messaging_Recipients.Where(r => r.CustomTarget == "locked@school.test").Select(r => r.Message.Content).SingleAsync());
    }
}
