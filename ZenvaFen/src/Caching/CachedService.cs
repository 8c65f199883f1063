/*
 * Base for services whose results are cached under keys built from the service's camel-cased type
 * name. Release drops the service's list and single entries through Cache.Default, so only the
 * current school's entries go, then raises CacheReleased with data from the subclass's
 * StateChangeData so listeners learn what changed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenvaFen.Extensions;
using ZenvaFen.Persistance;

namespace ZenvaFen.Caching
{
    [CachedService]
	public abstract class CachedService : Service
	{
		private readonly string _key;

		public delegate void CachedItemReleased(string clientId, string type, object changedData);
		public static event CachedItemReleased CacheReleased;

        protected enum CountMode { List, Direct }
        protected CountMode _countMode = CountMode.Direct;

		public CachedService()
		{
			_key = GetKey();
		}

		protected virtual string GetKey()
		{
			return GetType().Name.ToCamelCase();
		}

        protected string BuildKey(string type)
		{
			return _key + "_" + type;
		}

		protected string BuildPagedKey(string type, int page, int pageSize)
		{
			// For key "orderService", type "list", page 2 and size 20 this gives
			// "orderService_list_2_20"; Release removes only the unpaged list and single keys.
			return $"{_key}_{type}_{page}_{pageSize}";
		}

        public async Task Release(string clientId = "")
		{
            // Passes context id 0 and the current time on to StateChangeData.
            await Release(clientId, 0, DateTime.Now);
        }

        public async Task Release(string clientId, long contextId, DateTime? date = null)
        {
            clientId = clientId ?? "";

            //Remove list
            await Cache.Default.Remove(BuildKey("list"));

            //Remove single
            await Cache.Default.Remove(BuildKey("single"));

            // Notify listeners with the changed state of the service.
            if (CacheReleased != null)
                CacheReleased(clientId, GetKey(), await StateChangeData(contextId, date ?? DateTime.Now));
        }

        public bool IsCached() => true;
        public abstract Task<object> StateChangeData(long contextId, DateTime? date);
    }
}
