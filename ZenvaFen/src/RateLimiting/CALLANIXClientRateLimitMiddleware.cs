/*
 * Rate-limits requests per client by deriving the client id from each request.
 * ResolveIdentityAsync gives OPTIONS requests the shared options policy id; for other requests it
 * reads the Authorization header's scheme and credential. LogBlockedRequest records rejected
 * requests and hides the id when Basic credentials were sent.
 */
using AspNetCoreRateLimit;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace ZenvaFen.RateLimiting
{
    public class CALLANIXClientRateLimitMiddleware : RateLimitMiddleware<ClientRateLimitProcessor>
    {
        private readonly ILogger<CALLANIXClientRateLimitMiddleware> _logger;
        /// <summary>
        /// The processor is built from the same options value that is passed to the base
        /// middleware, and a null options wrapper gives null to both.
        /// </summary>
        public CALLANIXClientRateLimitMiddleware(RequestDelegate next, IProcessingStrategy processingStrategy,IOptions<ClientRateLimitOptions> options, IClientPolicyStore policyStore,IRateLimitConfiguration config, ILogger<CALLANIXClientRateLimitMiddleware> logger)
             : base(next, options == null ? null: options.Value,new ClientRateLimitProcessor((options == null ? null : options.Value), policyStore, processingStrategy), config)
        {
            _logger = logger;
        }
        public override async Task<ClientRequestIdentity> ResolveIdentityAsync(HttpContext httpContext)
        {
            var rtn = await base.ResolveIdentityAsync(httpContext);
            // The base client id is cleared first, so a request without a usable Authorization
            // header is counted under the empty id.
            rtn.ClientId = "";
            if (httpContext.Request.Method == "OPTIONS")
            {
                // CALLANIXRateLimitingPolicy registers this id at tier 1, where every limit is
                // double.MaxValue.
                rtn.ClientId = CALLANIXRateLimitingPolicy.OptionsPolicy;
            }
            else
            {
                string authorization = null;
                try
                {
                    authorization = (string)httpContext.Request.Headers["Authorization"];
                }
                catch (Exception) { }
                // Skip processing if the Authorization header is not found
                if (authorization == null || authorization.Length == 0)
                    return rtn;
                try
                {
                    // decode the Authorization header value based on scheme
                    var authorizationComponents = new string[2];
                    // The scheme is the text before the first space. With no space, IndexOf
                    // returns -1, Substring throws, and the catch leaves the id empty.
                    authorizationComponents[0] = authorization.Substring(0, authorization.IndexOf(' '));
                    authorizationComponents[1] = authorization.Substring(authorization.IndexOf(' ') + 1);
                    switch (authorizationComponents[0].ToLower())
                    {
                        case "bearer":
                            // All bearer callers share the empty Guid id and so draw on a single
                            // quota.
                            rtn.ClientId = Guid.Empty.ToString();
                            break;
                        case "basic":
                            // The Base64 value is decoded and its second colon-separated part is
                            // taken, so "app:key" gives "key". A value with no colon throws, and
                            // the id stays empty.
                            rtn.ClientId =
                                Encoding.UTF8.GetString(Convert.FromBase64String(
                                    authorizationComponents[1]))
                                    .Split(':')[1];
                            break;
                        case "tds":
                            // The id is the application entry; if that entry is missing, the
                            // lookup throws and the catch leaves the id empty.
                            var headers = ExtractTDSHeaderValues(authorizationComponents[1]);
                            rtn.ClientId = headers["application"];
                            break;
                    }
                }
                catch (Exception) { }
            }
            return rtn;
        }
        /// <summary>
        /// Splits on commas, skipping empty pieces, then on the first '='. Names lose all spaces
        /// and values lose all double quotes, so 'application="abc", key="x"' gives application→abc
        /// and key→x. A piece without '=' or a repeated name throws.
        /// </summary>
        public static IDictionary<string, string> ExtractTDSHeaderValues(string authorisation)
        {
            var headers = new Dictionary<string, string>();
            foreach (var entry in authorisation.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pos = entry.IndexOf("=");
                headers.Add(entry.Substring(0, pos).Replace(" ", ""), entry.Substring(pos + 1, entry.Length - pos - 1).Replace("\"", ""));
            }
            return headers;
        }
        protected override void LogBlockedRequest(HttpContext httpContext, ClientRequestIdentity identity, RateLimitCounter counter, RateLimitRule rule)
        {
            // The overage is counter.Count minus rule.Limit; for example, 245 calls against a
            // 240-per-minute rule logs 5.
            _logger.LogInformation($"Request {identity.HttpVerb}:{identity.Path} from ClientId {LoggableClientId(httpContext, identity)} has been blocked, quota {rule.Limit}/{rule.Period} exceeded by {counter.Count - rule.Limit}. Blocked by rule {rule.Endpoint}, TraceIdentifier {httpContext.TraceIdentifier}. MonitorMode: {rule.MonitorMode}");
        }
        private static string LoggableClientId(HttpContext httpContext, ClientRequestIdentity identity)
        {
            string authorization = httpContext.Request.Headers["Authorization"];
            // Basic headers, matched case-insensitively, log a placeholder instead of the decoded
            // id.
            if (authorization != null && authorization.StartsWith("basic ", StringComparison.OrdinalIgnoreCase))
                return "(basic credential)";
            return identity.ClientId;
        }
    }
}
