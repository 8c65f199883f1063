using BrataZo.Services;

namespace SelteRia.Services.Tests;

[Collection("Server")]
public class SignInTests(Server server)
{
    [Fact]
    public async Task SignIn_ThenReadSessionUserAndSchool()
    {
        var response = await BrataZo.Client.Authentication.AuthenticateUser(Server.Username, Server.Password);

        Assert.Equal(ResponseType.Success, response.Response);
    }
}
