/*
 * Extension methods that build absolute URLs from the current request's scheme, host and path
 * base, for an app-relative path, for the request's own path, or for the site root.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;

namespace ZenvaFen.Session
{
    public static class RequestExtensions
    {
        public static string ResolveClient(this HttpRequest request, string path)
        {
            return UriHelper.BuildAbsolute(request.Scheme, request.Host, request.PathBase, path.Replace("~/", "/"));
        }

        public static string GetFullPath(this HttpRequest request, bool includeQuery = false)
        {
            var scheme = request.Scheme;
            var host = request.Host;
            var pathBase = request.PathBase;
            var path = request.Path;
            // A default QueryString is empty, so the query is left off unless includeQuery is
            // true.
            var query = includeQuery ? request.QueryString : default;

            return UriHelper.BuildAbsolute(scheme, host, pathBase, path, query);
        }

        public static string GetRootPath(this HttpRequest request)
        {
            var scheme = request.Scheme;
            var host = request.Host;
            var pathBase = request.PathBase;

            return UriHelper.BuildAbsolute(scheme, host, pathBase);
        }
    }
}
