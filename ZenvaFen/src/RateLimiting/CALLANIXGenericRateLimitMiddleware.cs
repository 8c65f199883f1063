/*
 * Rate-limits requests per client through AspNetCoreRateLimit: the base middleware identifies the
 * client, counts requests and blocks them, using the processor built here from the client options
 * and policy store. This class only writes the log line for a blocked request.
 */
using AspNetCoreRateLimit;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ZenvaFen.RateLimiting
{
    /// <summary>
    /// AspNetCoreRateLimit client policies keyed as the library resolves the client: by the
    /// ClientRateLimiting ClientIdHeader, unlike CALLANIXClientRateLimitMiddleware, which reads the
    /// Authorization header.
    /// </summary>
    public class CALLANIXGenericRateLimitMiddleware : RateLimitMiddleware<ClientRateLimitProcessor>
    {
        private readonly ILogger<CALLANIXGenericRateLimitMiddleware> _logger;
        /// <summary>
        /// The ClientRateLimitProcessor is built from the same options value that goes to the base,
        /// so rule lookup and counting share one configuration. A null options wrapper passes null
        /// to both.
        /// </summary>
        public CALLANIXGenericRateLimitMiddleware(RequestDelegate next, IProcessingStrategy processingStrategy, IOptions<ClientRateLimitOptions> options, IClientPolicyStore policyStore, IRateLimitConfiguration config, ILogger<CALLANIXGenericRateLimitMiddleware> logger)
             : base(next, options?.Value, new ClientRateLimitProcessor(options?.Value, policyStore, processingStrategy), config)
        {
            _logger = logger;
        }

        protected override void LogBlockedRequest(HttpContext httpContext, ClientRequestIdentity identity, RateLimitCounter counter, RateLimitRule rule)
        {
            // The overage is counter.Count minus rule.Limit. For example, 12 counted against a
            // limit of 10 logs "exceeded by 2".
            _logger.LogInformation($"Request {identity.HttpVerb}:{identity.Path} from ClientId {identity.ClientId} has been blocked, quota {rule.Limit}/{rule.Period} exceeded by {counter.Count - rule.Limit}. Blocked by rule {rule.Endpoint}, TraceIdentifier {httpContext.TraceIdentifier}. MonitorMode: {rule.MonitorMode}");
        }
    }
}
