/*
 * Stores values in the distributed cache captured by CacheConfiguration, as JSON text encoded with
 * Encoding.Default, under keys prefixed with the application name held in CacheName.
 * CacheConfiguration must have set both the cache and CacheName before any call, since every
 * method reads them directly.
 */
using Microsoft.Extensions.Caching.Distributed;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Text.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace ZenvaFen.Caching
{
    internal class CacheClient : IDisposable
    {
        internal static string CacheName { get; set; }

		public async Task<T> Get<T>(string name)
		{
            var cacheData = await CacheConfiguration.Cache.GetAsync(CacheName + "_" + name);
            // A missing entry yields default(T), so null for reference types and zero for numbers,
            // which cannot be told apart from a stored default.
            return cacheData != null
                ? JsonSerializer.Deserialize<T>(Encoding.Default.GetString(cacheData))
                : default;
		}

		public async Task Store<T>(string name, T value, TimeSpan expiry = default, TimeSpan? absolute = default)
		{
            // A zero expiry counts as unset and becomes a 30-minute sliding window; absolute, when
            // given, also caps the entry's lifetime however often it is read.
            expiry = expiry == default ? new TimeSpan(0, 30, 0) : expiry;
            var expiryOptions = new DistributedCacheEntryOptions()
            {
                SlidingExpiration = expiry,
                AbsoluteExpirationRelativeToNow = absolute
            };
            await CacheConfiguration.Cache.SetAsync(CacheName + "_" + name, Encoding.Default.GetBytes(JsonSerializer.Serialize(value)), expiryOptions);
		}

		public async Task Remove(string name)
		{
            await CacheConfiguration.Cache.RemoveAsync(CacheName + "_" + name);
		}

        /// <summary>
        /// The client owns no resources of its own, so disposing does no work.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
