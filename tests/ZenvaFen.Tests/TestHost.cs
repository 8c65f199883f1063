using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ZenvaFen.Dependency;
using ZenvaFen.Settings;

// Settings and the Unity container are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenvaFen.Tests;

/// <summary>Starts ZenvaFen as a host does: AddCALLANIXDependency, then AddCALLANIXSettings, from one configuration.</summary>
public static class TestHost
{
    private static readonly Lazy<IServiceCollection> Services = new(() =>
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["CALLANIX:CryptoKey"] = "0123456789abcdef0123456789abcdef",
            ["CALLANIX:HMACKey"] = "test-hmac-key",
            ["UnityCore:Entries:0:Name"] = "settings",
            ["UnityCore:Entries:0:Source"] = typeof(ISettingsProvider).AssemblyQualifiedName,
            ["UnityCore:Entries:0:Target"] = typeof(Settings.Settings).FullName,
            ["UnityCore:Entries:0:Assembly"] = "ZenvaFen",
        }).Build();

        var services = new ServiceCollection();
        services.AddCALLANIXDependency(configuration);
        services.AddCALLANIXSettings(configuration);
        return services;
    });

    public static IServiceCollection Start() => Services.Value;
}
