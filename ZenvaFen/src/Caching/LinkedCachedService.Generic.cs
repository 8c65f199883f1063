/*
 * Wraps subclass data hooks for items grouped under a parent id with a read-through cache and with
 * hash-based change tracking. Get, List, PagedList and list-mode Count first call
 * ReleaseCacheIfStale. They then return the Cache.Default entry, or call the matching Perform hook
 * and store its result. Add, Update and Delete call their hook and then Release for the parent.
 * Initialize records a hash of the parent's data, StateChanged compares a fresh hash with it and
 * releases the cache on a difference, and StateChangeData resets that baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ZenvaFen.Dependency;
using ZenvaFen.Hashing;

namespace ZenvaFen.Caching;

[IsCachedAttribute]
public abstract class LinkedCachedService<T> : LinkedCachedService, ILinkedDataService<T, long>, IStatusService
{
    /// <summary>
    /// Get uses this to pick one item out of the parent's full list when a direct fetch is
    /// unavailable.
    /// </summary>
    protected virtual T SelectSingle(long id, IEnumerable<T> data) { throw new NotImplementedException(); }
    protected virtual async Task<int> PerformCount(long linkId) { throw new NotImplementedException(); }
    protected virtual async Task<T> PerformNew(string name, long linkId) { throw new NotImplementedException(); }
    protected virtual async Task<T> PerformGet(long id) { throw new NotImplementedException(); }
    /// <summary>
    /// This is the one hook with a working default, so List returns an empty sequence and list-mode
    /// Count returns zero until a subclass overrides it.
    /// </summary>
    protected virtual async Task<IEnumerable<T>> PerformList(long linkId) { return new T[0]; }
    protected virtual async Task<IEnumerable<T>> PerformPagedList(long linkId, int page, int pageSize) { throw new NotImplementedException(); }
    protected virtual async Task<IEnumerable<T>> PerformAdd(IEnumerable<T> data, long linkId) { throw new NotImplementedException(); }
    protected virtual async Task<IEnumerable<T>> PerformUpdate(IEnumerable<T> data, long linkId) { throw new NotImplementedException(); }
    protected virtual async Task PerformDelete(IEnumerable<long> ids, long linkId) { throw new NotImplementedException(); }
    /// <summary>
    /// When paging is supported, one page holding every item is hashed, so a change to any item
    /// alters the state.
    /// </summary>
    protected virtual async Task<object> GetState(long contextId, DateTime? date) { if (SupportsPagedList()) return await PerformPagedList(contextId, 0, int.MaxValue); return await PerformList(contextId); }
    /// <summary>
    /// Any exception while building or hashing the state yields "". So when "abc" is stored, a
    /// failing fetch counts as a change and triggers Release.
    /// </summary>
    protected virtual async Task<string> GetHashedState(long contextId, DateTime? date)
    {
        try { return ObjectHashing.HashObject(await GetState(contextId, date)); }
        catch (Exception) { return ""; }
    }
    /// <summary>
    /// Only the first hash for a key is kept; later calls leave an existing baseline untouched.
    /// </summary>
    public async Task Initialize(long contextId, DateTime? date)
    {
        string key = $"{GetKey()}_{contextId}";
        string state = await GetHashedState(contextId, date);
        lock (_context) if (!_context.ContainsKey(key)) _context.Add(key, state);
    }
    public async Task<bool> StateChanged(long contextId, DateTime? date)
    {
        string key = $"{GetKey()}_{contextId}";
        string data = await GetHashedState(contextId, date);
        // Indexing throws KeyNotFoundException when Initialize was never called for this key. A
        // null entry means no change is reported and only the new hash is stored.
        bool changed;
        lock (_context)
        {
            changed = (_context[key] != null) && _context[key] != data;
            _context[key] = data;
        }
        if (changed) await Release("", contextId, date);
        return changed;
    }
    public override async Task<object> StateChangeData(long contextId, DateTime? date)
    {
        // Storing the current hash makes the data sent here the baseline for the next
        // StateChanged, so only a later change is reported.
        string state = await GetHashedState(contextId, date);
        lock (_context) _context[$"{GetKey()}_{contextId}"] = state;
        if (MustSpecifyParent()) return null;
        return await List(contextId);
    }
    public async Task Finalize(long contextId, DateTime? date) { }
    /// <summary>
    /// Because the field is static, each closed type T has one dictionary that all instances with
    /// that T share, guarded by locking on the dictionary itself. A key is GetKey() followed by an
    /// underscore and the context id, so context 7 ends in "_7".
    /// </summary>
    private static Dictionary<string, string> _context = new Dictionary<string, string>();

    /// <summary>
    /// This always returns false here, so ReleaseCacheIfStale does nothing unless a derived class
    /// overrides this method.
    /// </summary>
    public override async Task<bool> IsCacheStale(long linkId)
    {
        return false;
    }

    public override async Task ReleaseCacheIfStale(long linkId)
    {
        await ReleaseCacheIfStale("", linkId);
    }

    private async Task ReleaseCacheIfStale(string clientId, long linkId)
    {
        if (await IsCacheStale(linkId))
        {
            await Release(clientId, linkId, DateTime.Now);
        }
    }

    public async Task<int> Count(long linkId)
    {
        return await Count("", linkId);
    }
    /// <summary>
    /// CountMode.Direct calls PerformCount on every call without caching. CountMode.List counts the
    /// cached list for the parent. Any other mode throws.
    /// </summary>
    public async Task<int> Count(string clientId, long linkId)
    {
        await ReleaseCacheIfStale("", linkId);
        switch (_countMode)
        {
            case CountMode.List: break;
            case CountMode.Direct: return await PerformCount(linkId);
            default: throw new NotImplementedException();
        }
        IEnumerable<T> data = await List(clientId, linkId);
        return data.Count();
    }
    public async Task<T> New(string name, long linkId)
    {
        await ReleaseCacheIfStale("", linkId);
        return await PerformNew(name, linkId);
    }
    public async Task<T> Get(long id, long linkId)
    {
        await ReleaseCacheIfStale("", linkId);
        // Items are cached per id within the one entry for the parent, so a hit matches id.
        string key = BuildKey("single", linkId);
        Dictionary<long, T> cached = await Cache.Default.Get<Dictionary<long, T>>(key);
        T result = default(T);
        if (cached != null) cached.TryGetValue(id, out result);
        try
        {
            // A cache miss or a missing id leads to a fetch or a list search. A null returned by
            // PerformGet is stored but still misses next time, so it is fetched again.
            if (result == null)
                if (SupportsGet())
                {
                    result = await PerformGet(id);
                    // A new dictionary is built from the cached one, the id is added, and the
                    // result is written back under the same parent key.
                    cached = cached == null ? new Dictionary<long, T>() : new Dictionary<long, T>(cached);
                    cached[id] = result;
                    await Cache.Default.Set(key, cached);
                }
                else
                    result = SelectSingle(id, await List(linkId));
        }
        catch (NotImplementedException)
        {
            // This runs when PerformGet keeps its default or SupportsGet throws
            // NotImplementedException, and it falls back to searching the list.
            result = SelectSingle(id, await List(linkId));
        }
        return result;
    }
    public async Task<IEnumerable<T>> List(long linkId)
    {
        return await List("", linkId);
    }
    /// <summary>
    /// The cache key depends only on the parent id, so every client shares one cached list. A null
    /// from PerformList is never a hit and is fetched again on the next call.
    /// </summary>
    public async Task<IEnumerable<T>> List(string clientId, long linkId)
    {
        await ReleaseCacheIfStale(clientId, linkId);
        string key = BuildKey("list", linkId);
        IEnumerable<T> result = await Cache.Default.Get<IEnumerable<T>>(key);
        if (result == null)
        {
            result = await PerformList(linkId);
            await Cache.Default.Set(key, result);
        }
        return result;
    }
    public async Task<IEnumerable<T>> PagedList(long linkId, int page, int pageSize)
    {
        await ReleaseCacheIfStale("", linkId);
        // Page and page size are part of the key, so each page shape is cached separately.
        string key = BuildPagedKey("pagedlist", linkId, page, pageSize);
        IEnumerable<T> result = await Cache.Default.Get<IEnumerable<T>>(key);
        if (result == null)
        {
            result = await PerformPagedList(linkId, page, pageSize);
            await Cache.Default.Set(key, result);
        }
        return result;
    }
    /// <summary>
    /// Release runs only after PerformAdd returns; if the hook throws, the cache is left unchanged.
    /// </summary>
    public async Task<IEnumerable<T>> Add(string clientId, IEnumerable<T> data, long linkId)
    {
        IEnumerable<T> result = await PerformAdd(data, linkId);
        await Release(clientId, linkId, DateTime.Now);
        return result;
    }
    public async Task<IEnumerable<T>> Update(string clientId, IEnumerable<T> data, long linkId)
    {
        IEnumerable<T> result = await PerformUpdate(data, linkId);
        await Release(clientId, linkId, DateTime.Now);
        return result;
    }
    /// <summary>
    /// Same order as Add and Update: delete through the hook, then release the parent's cache.
    /// </summary>
    public async Task Delete(string clientId, IEnumerable<long> ids, long linkId)
    {
        await PerformDelete(ids, linkId);
        await Release(clientId, linkId, DateTime.Now);
    }
    public virtual bool IsPeriodicCheck()
    {
        return false;
    }
}
