using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using ZenvaFen.Dependency;
using ZenvaFen.Integration;
using ZenvaFen.Session;

namespace ZenvaFen.Communication
{
    public static class CommunicationExtensions
    {
        internal static bool Registered = false;
        internal static bool PDFRegistered = false;

        /// <summary>
        /// Configure the base path of every registered service client from the
        /// TDS_ServicesPath setting of the CALLANIX configuration section
        /// </summary>
        /// <param name="services"></param>
        public static void AddTDSAdapter(this IServiceCollection services, IConfiguration configuration)
        {
            // Resolving clients needs the dependency resolver set up first; otherwise this throws
            // before any client is configured.
            if(!ZenvaFen.Dependency.DependencyExtensions.Registered)
                throw new InvalidOperationException("Please register the CALLANIX dependency resolver prior to Settings support: AddCALLANIXDependencyResolver");

            // Every resolved client gets the same TDS_ServicesPath value; a missing key passes
            // null to each client.
            foreach (IClientBase client in ZenvaFen.Dependency.DependencyResolver.ResolveAll<IClientBase>())
                client.ConfigureBasePath(configuration.GetSection("CALLANIX")["TDS_ServicesPath"]);

            // Set only after all clients are configured, so a throw partway leaves it false.
            Registered = true;
        }

        /// <summary>
        /// Configure the base path of every registered PDF renderer client from the
        /// PDF_RendererPath setting of the CALLANIX configuration section
        /// </summary>
        /// <param name="services"></param>
        public static void AddPDFRendering(this IServiceCollection services, IConfiguration configuration)
        {
            if (!ZenvaFen.Dependency.DependencyExtensions.Registered)
                throw new InvalidOperationException("Please register the CALLANIX dependency resolver prior to Settings support: AddCALLANIXDependencyResolver");

            // Same pattern as AddTDSAdapter, but for PDF renderer clients using the
            // PDF_RendererPath setting.
            foreach (IPDFRendererClientBase client in ZenvaFen.Dependency.DependencyResolver.ResolveAll<IPDFRendererClientBase>())
                client.ConfigureBasePath(configuration.GetSection("CALLANIX")["PDF_RendererPath"]);

            PDFRegistered = true;
        }
    }
}
