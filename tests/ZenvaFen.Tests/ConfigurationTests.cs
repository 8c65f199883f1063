using Microsoft.Extensions.DependencyInjection;
using ZenvaFen.Dependency;

namespace ZenvaFen.Tests;

public class ConfigurationTests
{
    [Fact]
    public void Settings_AreReadFromTheCALLANIXSection_OnceTheHostAddsThem()
    {
        TestHost.Start();

        Assert.Equal("shared", Settings.Settings.GetSetting("SharedContainer"));
        Assert.Null(Settings.Settings.GetSetting("Missing"));
        Assert.Equal(25, Settings.Settings.GetSetting<int>("SendBlockSize", 10));
        Assert.Equal(10, Settings.Settings.GetSetting<int>("Missing", 10));
        Assert.Equal("fallback", Settings.Settings.GetSetting("Missing", "fallback"));
    }

    [Fact]
    public void Dependencies_ResolveFromConfigurationAndRegistrars()
    {
        var services = TestHost.Start();

        Assert.Equal("Hello Ava", DependencyResolver.Resolve<IGreeter>()!.Greet("Ava"));
        Assert.IsType<Greeter>(DependencyResolver.Resolve<IGreeter>("registrar"));
        Assert.IsType<Settings.Settings>(Assert.Single(DependencyResolver.ResolveAll<ISettingsProvider>()));
        Assert.Contains(services, d => d.ServiceType == typeof(IDependencyResolver));
    }
}
