using BrataZo.Services;
using ZenvaFen;

namespace SelteRia.Services.Tests;

/// <summary>
/// Signing in and choosing a school, as the desktop app's sign-in and school list (006 AuthenticationWindow, SchoolList)
/// call them.
/// </summary>
[Collection("Server")]
public class SignInTests(Server server)
{
    [Fact]
    public async Task SignIn_ThenReadSessionUserAndSchool()
    {
        var session = await Server.SignIn();

        var user = await CallContext.CallInAuthContext(session, () => BrataZo.Client.Authentication.GetSessionUser());
        var school = await CallContext.CallInAuthContext(session, () => BrataZo.Client.Authentication.GetCurrentUserSchool());

        Assert.Equal(Server.Username, user.Username);
        Assert.Equal(Server.SchoolId, school.ID);
    }

    [Fact]
    public async Task ListSchools_ThenChooseOne()
    {
        var session = await Server.SignIn();

        var schools = await CallContext.CallInAuthContext(session, () => BrataZo.Client.Schools.ListForUser());
        await CallContext.CallInAuthContext(session, () => BrataZo.Client.Authentication.SetAuthenticatedSchool(schools.Single().Id));
        var school = await CallContext.CallInAuthContext(session, () => BrataZo.Client.Authentication.GetCurrentUserSchool());

        Assert.Equal(Server.SchoolId, school.ID);
    }
}
