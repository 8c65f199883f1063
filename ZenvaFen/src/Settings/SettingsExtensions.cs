/*
 * Registers settings support. It first checks that the dependency resolver is registered, then
 * hands the configuration to every ISettingsProvider the resolver already returns. Finally it adds
 * Settings as the ISettingsProvider singleton and sets Registered.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ZenvaFen.Dependency;

namespace ZenvaFen.Settings
{
    public static class SettingsExtensions
    {
        internal static bool Registered;

        public static void AddCALLANIXSettings(this IServiceCollection services, IConfiguration configuration)
        {
            // The check must come first because the providers are fetched from DependencyResolver.
            if (!DependencyExtensions.Registered)
                throw new InvalidOperationException("Please register the CALLANIX dependency resolver prior to Settings support: AddCALLANIXDependencyResolver");

            foreach (var provider in DependencyResolver.ResolveAll<ISettingsProvider>())
                provider.ConfigureProvider(configuration);

            services.AddSingleton<ISettingsProvider, Settings>();

            Registered = true;
        }
    }
}
