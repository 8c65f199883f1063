using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ZenvaFen;
using ZenvaFen.Communication;
using ZenvaFen.Dependency;
using ZenvaFen.Security.Errors;

namespace BrataZo.Tests;

/// <summary>
/// The client wrappers reach the TDS services as the program joins them: the services path comes from
/// CALLANIX:TDS_ServicesPath through AddTDSAdapter, the session token from the auth call context. A listener on
/// 127.0.0.1 plays the services and records what arrives.
/// </summary>
public class ServiceClientTests : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    private readonly string _base;

    public ServiceClientTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _base = $"http://127.0.0.1:{port}/tds/";
        _listener.Prefixes.Add(_base);
        _listener.Start();

        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["CALLANIX:TDS_ServicesPath"] = _base.TrimEnd('/'),
            ["UnityCore:Entries:0:Name"] = "settings-service",
            ["UnityCore:Entries:0:Source"] = typeof(IClientBase).AssemblyQualifiedName,
            ["UnityCore:Entries:0:Target"] = typeof(BrataZo.Services.SettingsClient).FullName,
            ["UnityCore:Entries:0:Assembly"] = "BrataZo",
        }).Build();
        var services = new ServiceCollection();
        services.AddCALLANIXDependency(configuration);
        services.AddTDSAdapter(configuration);
    }

    public void Dispose() => _listener.Close();

    private async Task<(string Path, string Method, string? Authorization, JObject Body)> Serve(int status, string reply)
    {
        var context = await _listener.GetContextAsync();
        using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
        var seen = (context.Request.Url!.AbsolutePath, context.Request.HttpMethod, context.Request.Headers["Authorization"], JObject.Parse(await reader.ReadToEndAsync()));
        context.Response.StatusCode = status;
        var bytes = Encoding.UTF8.GetBytes(reply);
        context.Response.ContentType = "application/json";
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
        return seen;
    }

    [Fact]
    public async Task GetSetting_PostsToControllerAction_WithSessionToken_AndReadsTheJsonResult()
    {
        var session = Guid.NewGuid();
        var served = Serve(200, "\"45\"");

        var value = await CallContext.CallInAuthContext(session, () => BrataZo.Client.Settings.GetSetting("SessionTimeOut"));

        var (path, method, authorization, body) = await served;
        Assert.Equal("45", value);
        Assert.Equal("/tds/Settings/GetSetting", path);
        Assert.Equal("POST", method);
        Assert.Equal("Bearer " + session, authorization);
        Assert.Equal("SessionTimeOut", (string?)body.Properties().Single().Value);
    }

    [Fact]
    public async Task FailedCall_ThrowsApiException_WithStatusAndResponse()
    {
        var served = Serve(401, "{\"status\":401}");

        var error = await Assert.ThrowsAsync<ApiException>(() =>
            CallContext.CallInAuthContext(Guid.NewGuid(), () => BrataZo.Client.Settings.AddSetting("a", "b")));

        await served;
        Assert.Equal(401, error.StatusCode);
        Assert.Contains("401", error.Response);
    }
}
