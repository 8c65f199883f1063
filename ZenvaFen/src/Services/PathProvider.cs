/*
 * Turns relative paths into request URLs or server file paths. MapPath reads the current request
 * through SessionAccess, so it works only inside a request. The two server-path methods use the
 * environment stored by UsePathProvider, which must run at startup before they are called.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace ZenvaFen.Services
{
    public class PathProvider
    {
        private static IWebHostEnvironment _hostEnvironment;

        internal static void Configure(IWebHostEnvironment environment)
        {
            _hostEnvironment = environment;
        }

        public static string MapPath(string path)
        {
            var currentRequest = Session.SessionAccess.CurrentContext.Request;
            // The base ends in PathBase plus a slash, so PathBase /app and path img/a.png give
            // .../app/img/a.png. A path starting with a slash replaces the whole base, because
            // Path.Combine treats it as rooted.
            return System.IO.Path.Combine($"{currentRequest.Scheme}://{currentRequest.Host}{currentRequest.PathBase}/", path);
        }

        public static string MapServerPath(string path)
        {
            return System.IO.Path.Combine(_hostEnvironment.ContentRootPath, path);
        }

        public static string MapContentServerPath(string path)
        {
            return System.IO.Path.Combine(_hostEnvironment.WebRootPath, path);
        }
    }

    public static class PathProviderConfig
    {
        public static IApplicationBuilder UsePathProvider(this IApplicationBuilder app)
        {
            var environment = app.ApplicationServices.GetRequiredService<IWebHostEnvironment>();
            PathProvider.Configure(environment);

            return app;
        }
    }
}
