/*
 * Registers Identity support at startup. It requires the dependency resolver to be registered
 * first, lets every resolved IIdentityProvider configure the service collection, then registers
 * IdentityProvider as the singleton IIdentityProvider.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaFen.Dependency;

namespace ZenvaFen.Security.ApplicationAuthentication
{
    public static class IdentityExtensions
    {
        /// <summary>
        /// Becomes true only after AddCALLANIXIdentity finishes, so other startup code can check it
        /// to enforce call order.
        /// </summary>
        internal static bool Registered = false;

		/// <summary>
		/// Adds Identity support.
		/// </summary>
		/// <param name="services"></param>
		public static void AddCALLANIXIdentity(this IServiceCollection services)
		{
			if (!DependencyExtensions.Registered)
				throw new System.InvalidOperationException("Please register the CALLANIX dependency resolver prior to Settings support: AddCALLANIXDependencyResolver");

			var identities = DependencyResolver.ResolveAll<IIdentityProvider>();

			foreach (var identity in identities)
			{
				identity.ConfigureProvider(services);
			}

			services.AddSingleton<IIdentityProvider, IdentityProvider>();
			Registered = true;
		}
    }
}
