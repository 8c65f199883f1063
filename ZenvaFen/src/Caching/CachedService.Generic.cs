/*
 * Generic base for a cached data service keyed by long ids. Reads (List, PagedList, Get) first
 * look in Cache.Default under keys from BuildKey or BuildPagedKey, and only on a miss call the
 * overridable Perform hooks and store what they return. Writes (New, Add, Update, Delete) run
 * their hook and then call Release so that later reads reload. A static map holds a hash of each
 * service's state: Initialize records the first hash, and StateChanged compares against it and
 * releases on a difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenvaFen.Dependency;

namespace ZenvaFen.Caching
{
    [IsCached]
    public abstract class CachedService<T> : CachedService, IDataService<T, long>, IStatusService
    {
        /// <summary>
        /// Get uses this to pick one item from the full list when no per-id load is available; it
        /// throws unless a subclass overrides it.
        /// </summary>
        protected virtual T SelectSingle(long id, IEnumerable<T> data)
        {
            throw new NotImplementedException();
        }

        protected virtual async Task<int> PerformCount()
        {
            throw new NotImplementedException();
        }

        protected virtual async Task<T> PerformNew(string name)
        {
            throw new NotImplementedException();
        }

        protected virtual async Task<T> PerformGet(long id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unlike the other hooks, this one returns an empty array by default, so List caches an
        /// empty sequence instead of failing.
        /// </summary>
        protected virtual async Task<IEnumerable<T>> PerformList()
        {

            return new T[] { };
        }

        protected virtual async Task<IEnumerable<T>> PerformPagedList(int page, int pageSize)
        {
            throw new NotImplementedException();

        }

        protected virtual async Task<IEnumerable<T>> PerformAdd(IEnumerable<T> data)
        {
            throw new NotImplementedException();
        }

        protected virtual async Task<IEnumerable<T>> PerformUpdate(IEnumerable<T> data)
        {
            throw new NotImplementedException();
        }

        protected virtual async Task PerformDelete(IEnumerable<long> ids)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This calls the Perform hooks directly and skips the cache, so the hash reflects the
        /// source. Page 0 with int.MaxValue as the page size asks for everything as one page.
        /// </summary>
        protected virtual async Task<object> GetState(long contextId, DateTime? date)
        {
            if (this.SupportsPagedList())
                return await this.PerformPagedList(0, int.MaxValue);
            return await this.PerformList();
        }

        /// <summary>
        /// A static field in a generic class exists once per closed type, so each
        /// CachedService&lt;T&gt; has its own map from GetKey() to the last state hash. Every
        /// access is under a lock on it.
        /// </summary>
        static Dictionary<string, string> _context = new Dictionary<string, string>();

        /// <summary>
        /// Any failure while loading or hashing becomes the empty string, which StateChanged then
        /// compares like any other hash.
        /// </summary>
        protected virtual async Task<string> GetHashedState(long contextId, DateTime? date)
        {
            try
            {
                return Hashing.ObjectHashing.HashObject(await GetState(contextId, date));
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// The hash is computed before the lock because await is not allowed inside it. The entry
        /// is added only when missing, so a repeated call keeps the first baseline.
        /// </summary>
        public async Task Initialize(long contextId, DateTime? date)
        {
            var key = this.GetKey();
            var state = await GetHashedState(contextId, date);
            lock (_context)
            {
                if (!_context.ContainsKey(key))
                    _context.Add(key, state);
            }

        }
        public async Task<bool> StateChanged(long contextId, DateTime? date)
        {
            var key = this.GetKey();
            var data = await GetHashedState(contextId, date);
            // Initialize must have run for this key first, or the indexer throws
            // KeyNotFoundException. A null entry reports no change once and then stores the fresh
            // hash.
            bool result;
            lock (_context)
            {
                result = _context[key] != null && _context[key] != data;
                _context[key] = data;
            }
            // Release runs outside the lock, with an empty client id.
            if (result)
                await this.Release("", contextId, date);
            return result;
        }
        public override async Task<object> StateChangeData(long contextId, DateTime? date)
        {
            // Storing the current hash makes the data handed out the baseline for the next
            // StateChanged call, so a later change is still reported.
            var state = await GetHashedState(contextId, date);
            lock (_context)
                _context[this.GetKey()] = state;
            return await this.List();
        }
        /// <summary>
        /// Finalize does nothing here.
        /// </summary>
        public async Task Finalize(long contextId, DateTime? date)
        {
        }


        /// <summary>
        /// _countMode picks the strategy: List counts the cached list, Direct calls PerformCount,
        /// which throws unless overridden, and any other value throws.
        /// </summary>
        public async Task<int> Count()
        {
            switch (_countMode)
            {

                case CountMode.List:
                    return (await List()).Count();
                case CountMode.Direct:
                    return await PerformCount();
                default:
                    throw new NotImplementedException();
            }
        }

        public async Task<T> New(string name)
        {
            var result = await PerformNew(name);
            // The context id is 0 and the date is the current time, as in Add, Update and Delete.
            await Release("", 0, DateTime.Now);
            return result;
        }

        public async Task<T> Get(long id)
        {
            var key = BuildKey("single");
            // Items are cached per id in the one entry Release removes, so a hit matches the id.
            var cached = await Cache.Default.Get<Dictionary<long, T>>(key);
            T result = default(T);
            if (cached != null)
                cached.TryGetValue(id, out result);
            try
            {
                // If the id is not in the cached map, result is still default(T), and it is loaded
                // here.
                if (result == null)
                    if (SupportsGet())
                    {
                        result = await PerformGet(id);
                        // The map is copied before the new item is added, so the dictionary
                        // obtained from the cache is not changed in place.
                        cached = cached == null ? new Dictionary<long, T>() : new Dictionary<long, T>(cached);
                        cached[id] = result;
                        await Cache.Default.Set(key, cached);
                    }
                    else
                        result = SelectSingle(id, await List());
            }
            catch (NotImplementedException)
            {
                result = SelectSingle(id, await List());

            }
            return result;
        }
        public async Task<IEnumerable<T>> List()
        {
            var key = BuildKey("list");
            // A null from the cache counts as a miss, and whatever PerformList returns is stored,
            // even when it is empty.
            var result = await Cache.Default.Get<IEnumerable<T>>(key);
            if(result == null)
            {
                result = await PerformList();
                await Cache.Default.Set(key, result);
            }
            return result;
        }

        public async Task<IEnumerable<T>> PagedList(int page, int pageSize)
        {
            // Page and page size are part of the key, so each page is cached separately, and
            // PerformPagedList only runs for a page that is not stored yet.
            var key = BuildPagedKey("pagedlist", page, pageSize);
            var result = await Cache.Default.Get<IEnumerable<T>>(key);
            if (result == null)
            {
                result = await PerformPagedList(page, pageSize);
                await Cache.Default.Set(key, result);
            }
            return result;
        }
        public async Task<IEnumerable<T>> Add(string clientId, IEnumerable<T> data)
        {
            // The caller's clientId is passed on to Release, which runs after the hook has
            // finished.
            var result = await PerformAdd(data);
            await Release(clientId, 0, DateTime.Now);
            return result;
        }
        public async Task<IEnumerable<T>> Update(string clientId, IEnumerable<T> data)
        {
            var result = await PerformUpdate(data);
            await Release(clientId, 0, DateTime.Now);
            return result;
        }
        public async Task Delete(string clientId, IEnumerable<long> ids)
        {
            await PerformDelete(ids);
            await Release(clientId, 0, DateTime.Now);
        }

        /// <summary>
        /// Returns false by default; subclasses can override it.
        /// </summary>
        public virtual bool IsPeriodicCheck()
        {
            return false;
        }
    }

    /// <summary>
    /// A marker attribute with no members, placed on CachedService&lt;T&gt; above.
    /// </summary>
    public class IsCachedAttribute : Attribute
    {
    }
}
