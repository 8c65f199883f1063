using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ZenvaFen.Dependency;
using ZenvaFen.Settings;

// Settings, the Unity container and the mock session are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenvaFen.Tests;

public interface IGreeter { string Greet(string name); }

public class Greeter : IGreeter { public string Greet(string name) => $"Hello {name}"; }

/// <summary>Registered through configuration; its RegisterTypes adds the named greeter.</summary>
public class TestRegistrar : IDependencyRegistrar
{
    public void RegisterTypes(Unity.IUnityContainer container) =>
        Unity.UnityContainerExtensions.RegisterType<IGreeter, Greeter>(container, "registrar");
}

/// <summary>Starts ZenvaFen as a host does: AddCALLANIXDependency, then AddCALLANIXSettings, from one configuration.</summary>
public static class TestHost
{
    private static readonly Lazy<IServiceCollection> Services = new(() =>
    {
        string asm = typeof(TestHost).Assembly.GetName().Name!;
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["CALLANIX:CryptoKey"] = "0123456789abcdef0123456789abcdef",
            ["CALLANIX:HMACKey"] = "test-hmac-key",
            ["CALLANIX:SendBlockSize"] = "25",
            ["CALLANIX:SharedContainer"] = "shared",
            ["UnityCore:Entries:0:Name"] = "settings",
            ["UnityCore:Entries:0:Source"] = typeof(ISettingsProvider).AssemblyQualifiedName,
            ["UnityCore:Entries:0:Target"] = typeof(Settings.Settings).FullName,
            ["UnityCore:Entries:0:Assembly"] = "ZenvaFen",
            ["UnityCore:Entries:1:Name"] = "",
            ["UnityCore:Entries:1:Source"] = typeof(IGreeter).AssemblyQualifiedName,
            ["UnityCore:Entries:1:Target"] = typeof(Greeter).FullName,
            ["UnityCore:Entries:1:Assembly"] = asm,
            ["Unity:Entries:0:Name"] = "test",
            ["Unity:Entries:0:Source"] = typeof(IDependencyRegistrar).AssemblyQualifiedName,
            ["Unity:Entries:0:Target"] = typeof(TestRegistrar).FullName,
            ["Unity:Entries:0:Assembly"] = asm,
        }).Build();

        var services = new ServiceCollection();
        services.AddCALLANIXDependency(configuration);
        services.AddCALLANIXSettings(configuration);
        return services;
    });

    public static IServiceCollection Start() => Services.Value;
}
