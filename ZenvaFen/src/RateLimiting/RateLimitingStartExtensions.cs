/*
 * Registers the options, memory cache, in-memory rate-limit stores, configuration and tier policy
 * service for client rate limiting, and adds the client or generic rate-limit middleware to the
 * pipeline.
 */
using AspNetCoreRateLimit;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using ZenvaFen.Dependency;

namespace ZenvaFen.RateLimiting
{
    public static class RateLimitingStartExtensions
    {
        /// <summary>
        /// Throws InvalidOperationException unless AddCALLANIXDependencyResolver ran first. Pass
        /// skipCacheConfig when the host already registers the memory cache.
        /// </summary>
        public static void AddCALLANIXRatePolicies(this IServiceCollection services, IConfiguration configuration, bool skipCacheConfig = false)
        {
            if (!DependencyExtensions.Registered)
                throw new InvalidOperationException("Please register the CALLANIX dependency resolver prior to Settings support: AddCALLANIXDependencyResolver");
            services.AddOptions();
            if (!skipCacheConfig)
                services.AddMemoryCache();
            // Client options and policies bind from the ClientRateLimiting and
            // ClientRateLimitPolicies configuration sections.
            services.Configure<ClientRateLimitOptions>(configuration.GetSection("ClientRateLimiting"));
            services.Configure<ClientRateLimitPolicies>(configuration.GetSection("ClientRateLimitPolicies"));
            // Registers AspNetCoreRateLimit's in-memory stores, including the IClientPolicyStore
            // that the tier policy writes to.
            StartupExtensions.AddInMemoryRateLimiting(services);
            services.AddSingleton<IRateLimitConfiguration, RateLimitConfiguration>();
            // As a singleton, there is one CALLANIXRateLimitingPolicy and one two-minute timer per
            // container, created when it is first resolved.
            services.AddSingleton<ITTSRateLimitingPolicy, CALLANIXRateLimitingPolicy>();
        }
        public static IApplicationBuilder UseCALLANIXClientRateLimiting(this IApplicationBuilder builder)
        {
            // The middleware's constructor dependencies come from the services registered by
            // AddCALLANIXRatePolicies.
            return builder.UseMiddleware<CALLANIXClientRateLimitMiddleware>();
        }
        public static IApplicationBuilder UseCALLANIXGenericRateLimiting(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<CALLANIXGenericRateLimitMiddleware>();
        }
    }
}
