/*
 * Base class for linked caches: it builds cache keys from the type's camel-cased name, and on
 * release it removes the list and single-item entries for a link. It then raises a static
 * CacheReleased event. The event carries state-change data from the subclass, or null when
 * skipState is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenvaFen.Persistance;
using ZenvaFen.Extensions;
using ZenvaFen.Dependency;
using ZenvaFen.Hashing;

namespace ZenvaFen.Caching
{
	[CachedService()]
    public abstract class LinkedCachedService : Service, ICacheWatch
	{
		public delegate void CachedItemReleased(string clientId, long linkId, string type, object changedData);
		public static event CachedItemReleased CacheReleased;

        protected enum CountMode
        {
            List, Direct
        }

        /// <summary>
        /// Direct counts through PerformCount; subclasses set List to count the cached list
        /// instead.
        /// </summary>
        protected CountMode _countMode = CountMode.Direct;

		protected virtual string GetKey()
		{
			return GetType().Name.ToCamelCase();
		}

		public virtual bool MustSpecifyParent() { return false; }

		// Build cache keys to store/retrieve by

		protected string BuildKey(string type, long id)
		{
			return $"{GetKey()}_{type}_{id}";
		}

		protected string BuildPagedKey(string type, long id, int page, int pageSize)
		{
			return $"{GetKey()}_{type}_{id}_{page}_{pageSize}";
		}

		// Releases cache

		public async Task Release(string clientId = "")
		{
			// Release without a link uses link id 0.
			await Release(clientId, 0, DateTime.Now);
		}

		public async Task Release(string clientId, long linkId, DateTime? date = null, bool skipState = false)
		{
			// Only the list and single entries are removed here, not paged-list entries.
			await Cache.Default.Remove(BuildKey("list", linkId));
			await Cache.Default.Remove(BuildKey("single", linkId));
			// Because of the null-conditional invoke, StateChangeData runs only when a handler is
			// subscribed.
			CacheReleased?.Invoke(clientId ?? "", linkId, GetKey(), skipState ? null : await StateChangeData(linkId, date == null ? DateTime.Now : (DateTime)date));			
		}
        public bool IsCached() => true;
        public abstract Task<object> StateChangeData(long contextId, DateTime? date);
        public abstract Task<bool> IsCacheStale(long linkId);
		public abstract Task ReleaseCacheIfStale(long linkId);
    }
}
