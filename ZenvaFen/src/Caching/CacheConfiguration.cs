/*
 * Registers an IDistributedCache at startup and, once the app is built, captures it into a static
 * field for CacheClient. Settings choose the engine: Redis when distributed caching is enabled and
 * the engine setting is redis, otherwise an in-memory cache. AddCALLANIXDistributedCaching must
 * run during service registration and ConfigureCALLANIXDistributedCaching afterwards, or Cache
 * stays null.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.DependencyInjection;
using System;
using ZenvaFen.Settings;

namespace ZenvaFen.Caching
{
    public static class CacheConfiguration
    {
        private static IDistributedCache _cache;
        internal static IDistributedCache Cache => _cache;

        public static void AddCALLANIXDistributedCaching(this IServiceCollection services)
        {
            // With UseDistributedCaching false the engine is "standard"; with it true, any engine
            // name other than redis (compared in lower case) also falls through to the in-memory
            // default.
            string cacheEngine = Settings.Settings.GetSetting("UseDistributedCaching", false) ? Settings.Settings.GetSetting("DistributedCachingEngine", "redis").ToLower() : "standard";
            switch (cacheEngine)
            {
                case "redis":
                    services.AddStackExchangeRedisCache(options =>
                    {
                        options.Configuration = Settings.Settings.GetSetting("DistributedCachingConnection", "");
                    });
                    services.Add(ServiceDescriptor.Singleton<IDistributedCache, RedisCache>());
                    break;
                default:
                    services.AddDistributedMemoryCache();
                    services.Add(ServiceDescriptor.Singleton<IDistributedCache, MemoryDistributedCache>());
                    break;
            }
        }

        public static void ConfigureCALLANIXDistributedCaching(this IApplicationBuilder app, string appName)
        {
            // appName becomes the first segment of every stored key, so apps with different names
            // keep separate entries in one shared cache.
            CacheClient.CacheName = appName;
            _cache = app.ApplicationServices.GetService<IDistributedCache>();
        }
    }
}
