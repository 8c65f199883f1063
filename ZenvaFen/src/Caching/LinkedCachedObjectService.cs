using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenvaFen.Dependency;
using ZenvaFen.Extensions;
using ZenvaFen.Hashing;

namespace ZenvaFen.Caching
{
    [IsCached()]
    public abstract class LinkedCachedObjectService<T> : LinkedCachedService, ILinkedDataObjectService<T>, IStatusService
	{
		protected virtual T SelectSingle(long id, IEnumerable<T> data)
		{
			throw new NotImplementedException();
		}

        protected virtual async Task<int> PerformCount(long linkId) 
        {
            throw new NotImplementedException();
		}

        protected virtual async Task<T> PerformNew(string name, long linkId)
        {
            throw new NotImplementedException();
        }

        protected virtual async Task<T> PerformGet(long id)
		{
            throw new NotImplementedException();
        }

        protected virtual async Task<IEnumerable<T>> PerformList(long linkId) 
        {
            return new T[0];
        }

        protected virtual async Task<IEnumerable<T>> PerformPagedList(long linkId, int page, int pageSize)
        {
        	throw new NotImplementedException();
        }

        protected virtual async Task<IEnumerable<T>> PerformAdd(IEnumerable<T> data, long linkId)
        {
        	throw new NotImplementedException();
        }

		protected virtual async Task<IEnumerable<T>> PerformUpdate(IEnumerable<T> data, long linkId)
		{
			throw new NotImplementedException();
		}

        protected virtual async Task PerformDelete(IEnumerable<T> data, long linkId)
		{
			throw new NotImplementedException();
		}

        // Tracks changes in the data of each context for this cache item

        private static Dictionary<string, string> _context = new Dictionary<string, string>();

        // Retrieves a representation of the list/paged list for change detection (only works with paged list if SupportsPagedList() is true)

        protected virtual async Task<object> GetState(long contextId, DateTime? date)
        {
            if (SupportsPagedList())
                return await PerformPagedList(contextId, 0, int.MaxValue);

            return await PerformList(contextId);
        }

        protected virtual async Task<string> GetHashedState(long contextId, DateTime? date)
        {
            try
            {
                return ObjectHashing.HashObject(await GetState(contextId, date));
            }
            catch (Exception)
            {
                // If the state cannot be read or hashed, an empty string is stored and compared
                // like any other hash.
                return "";
            }
        }

        public async Task Initialize(long contextId, DateTime? date)
        {
            string key = $"{GetKey()}_{contextId}";
            string state = await GetHashedState(contextId, date);

            // Only the first state seen for a key is kept; later calls leave the baseline
            // untouched.
            lock (_context)
                if (!_context.ContainsKey(key))
                    _context.Add(key, state);
		}

        public async Task<bool> StateChanged(long contextId, DateTime? date)
        {
            string key = $"{GetKey()}_{contextId}";
            string data = await GetHashedState(contextId, date);

            // Initialize must have run for this context first, or the lookup throws. A null entry
            // never counts as a change, but the current hash is still stored as the new baseline.
            bool result;
            lock (_context)
            {
                result = _context[key] != null && _context[key] != data;
                _context[key] = data;
            }

            // Releasing also raises CacheReleased, which calls StateChangeData and stores the
            // hash of the data it hands out.
            if (result)
                await Release("", contextId, date);

            return result;
		}

		public override async Task<object> StateChangeData(long contextId, DateTime? date)
		{
            // Stores the current hash so the data handed out is the baseline for the next
            // StateChanged, and a later change is still reported.
            string state = await GetHashedState(contextId, date);
            lock (_context)
                _context[$"{GetKey()}_{contextId}"] = state;
            return await List(contextId);
		}

		public async Task Finalize(long contextId, DateTime? date) { }

        public override async Task<bool> IsCacheStale(long linkId) { return false; }

		public override async Task ReleaseCacheIfStale(long linkId)
		{
			await ReleaseCacheIfStale("", linkId);
		}

		private async Task ReleaseCacheIfStale(string clientId, long linkId)
		{
			if (await IsCacheStale(linkId))
			{
				await Release(clientId, linkId);
			}
		}

		// Get the count of all linked items (counting list)

		public async Task<int> Count(long linkId)
		{
            return await Count("", linkId);
		}

		public async Task<int> Count(string clientId, long linkId)
		{
			await ReleaseCacheIfStale("", linkId);

            // The base class defaults to Direct, so PerformCount must be overridden unless a
            // subclass switches to List.
            switch (_countMode)
            {
                case CountMode.List:
                    return (await List(clientId, linkId)).Count();
				case CountMode.Direct:
					return await PerformCount(linkId);
            }

			// Reached only for a CountMode value with no case above.
			throw new NotImplementedException();
		}

		// Create a new instance of the linked item

		public async Task<T> New(string name, long linkId)
		{
			await ReleaseCacheIfStale("", linkId);

            return await PerformNew(name, linkId);
        }

		// Get a single linked item

		public async Task<T> Get(long id, long linkId)
		{
			await ReleaseCacheIfStale("", linkId);

            string key = BuildKey("single", linkId);

            // Items are cached per id within one entry for the link, so a hit matches id.
            Dictionary<long, T> cached = await Cache.Default.Get<Dictionary<long, T>>(key);
            T result = default(T);
            if (cached != null)
                cached.TryGetValue(id, out result);
			try
			{
				// On a cache miss, PerformGet is used only if SupportsGet() allows it; otherwise
				// the item is picked from the full list.
				if (result == null)
                    if (SupportsGet())
                    {
                        result = await PerformGet(id);
                        cached = cached == null ? new Dictionary<long, T>() : new Dictionary<long, T>(cached);
                        cached[id] = result;
					    await Cache.Default.Set(key, cached);
                    }
                    else
						result = SelectSingle(id, await List(linkId));
			}
			catch (NotImplementedException)
			{
				// A subclass that leaves PerformGet unimplemented still works, because the item is
				// then taken from the list.
				result = SelectSingle(id, await List(linkId));
			}

			return result;
		}

		// Get every linked item in the list

		public async Task<IEnumerable<T>> List(long linkId)
		{
            return await List("", linkId);
		}

		public async Task<IEnumerable<T>> List(string clientId, long linkId)
		{
			await ReleaseCacheIfStale(clientId, linkId);

			string key = BuildKey("list", linkId);

            IEnumerable<T> result = await Cache.Default.Get<IEnumerable<T>>(key);
			if (result == null)
			{
				result = await PerformList(linkId);
				// The result is cached even when it is empty, so an empty list is served from the
				// cache until it is released.
				await Cache.Default.Set(key, result);
			}

			return result;
		}

        // Gets a paginated version of the linked list

        public async Task<IEnumerable<T>> PagedList(long linkId, int page, int pageSize)
		{
			await ReleaseCacheIfStale("", linkId);

			string key = BuildPagedKey("pagedlist", linkId, page, pageSize);

			IEnumerable<T> result = await Cache.Default.Get<IEnumerable<T>>(key);
			if (result == null)
			{
				result = await PerformPagedList(linkId, page, pageSize);
				// Each page and page size pair gets its own entry, because the page and size are
				// part of the key.
				await Cache.Default.Set(key, result);
			}

			return result;
		}

		// Add new linked items to the data source

		public async Task<IEnumerable<T>> Add(string clientId, IEnumerable<T> data, long linkId)
		{
			// The cache is released only after the write succeeds; if PerformAdd throws, cached
			// entries stay as they are.
			IEnumerable<T> result = await PerformAdd(data, linkId);

			await Release(clientId, linkId);

			return result;
		}

		// Update existing linked item in data source

		public async Task<IEnumerable<T>> Update(string clientId, IEnumerable<T> data, long linkId)
		{
            IEnumerable<T> result = await PerformUpdate(data, linkId);

			// Release clears the list and single entries and notifies listeners with the reloaded
			// list.
			await Release(clientId, linkId);
            
            return result;
        }

		// Delete existing linked items from the data source

		public async Task Delete(string clientId, IEnumerable<T> data, long linkId)
		{
            // A failed delete leaves the cache untouched.
            await PerformDelete(data, linkId);

			await Release(clientId, linkId);
		}

		// Linked Caching Services can override this to indicate if they periodically poll data

		public virtual bool IsPeriodicCheck() { return false;  }
    }
}
