/*
 * Startup hooks that hand the app configuration to DependencyResolver and register
 * DependencyResolverInstance as the singleton IDependencyResolver.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace ZenvaFen.Dependency
{
    public static class DependencyExtensions
    {
        internal static bool Registered = false;

        /// <summary>
        /// Must run before anything reads DependencyResolver.Container, which is built from this
        /// configuration on first access.
        /// </summary>
        public static void AddCALLANIXDependency(this IServiceCollection services, IConfiguration configuration)
        {
            DependencyResolver.SetConfiguration(configuration);
            services.AddSingleton<IDependencyResolver, DependencyResolverInstance>();

            Registered = true;
        }

        /// <summary>
        /// Only affects a container not yet built.
        /// </summary>
        public static void SetConfiguration(IConfiguration configuration)
        {
            DependencyResolver.SetConfiguration(configuration);
        }
    }
}
