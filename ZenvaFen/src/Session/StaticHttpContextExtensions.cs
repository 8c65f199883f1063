/*
 * Registers an HttpContextAccessor and passes it, with the host environment, to SessionAccess, so
 * static code such as PathProvider.MapPath can reach the current request.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace ZenvaFen.Session
{

    public static class StaticHttpContextExtensions
    {
        public static void AddCALLANIXHttpContextAccessor(this IServiceCollection services)
        {
            // One singleton serves all requests, because HttpContextAccessor tracks the current
            // context per async flow.
            services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        }

        /// <summary>
        /// Must run after AddCALLANIXHttpContextAccessor, or GetRequiredService throws.
        /// </summary>
        public static IApplicationBuilder UseStaticHttpContext(this IApplicationBuilder app, IHostEnvironment environment)
        {
            var httpContextAccessor = app.ApplicationServices.GetRequiredService<IHttpContextAccessor>();

            SessionAccess.Configure(httpContextAccessor, environment);

            return app;
        }
    }
}
