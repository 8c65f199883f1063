/*
 * Base for long-keyed data services: public operations forward to protected Perform hooks that
 * subclasses override, and every hook except PerformList throws NotImplementedException until
 * then. Add, Update and Delete call Release once their hook returns. Change tracking hashes the
 * current data and stores the hash under GetKey in a static dictionary. Initialize must run first
 * to seed that entry. StateChanged compares against it and replaces it, and StateChangeData
 * re-baselines it before returning the list.
 */
using ZenvaFen.Dependency;

namespace ZenvaFen.Persistance;

public class PersistanceService<T> : PersistanceService, IDataService<T, long>, IStatusService
{
    /// <summary>
    /// Throws by default, so Get's fallback path only works once a subclass overrides this.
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

    protected virtual async Task<IEnumerable<T>> PerformList()
    {
        // With this empty default, List, Count in List mode and the state hash all see zero items
        // until a subclass supplies data.
        return [];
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

    protected virtual async Task<object?> GetState(long contextId, DateTime? date)
    {
        // When the concrete type declares PerformPagedList, one page holding every item forms the
        // fingerprint, so changes anywhere in the data are seen.
        if (SupportsPagedList()) return await PerformPagedList(0, int.MaxValue);
        return await PerformList();
    }

    protected virtual async Task<string?> GetHashedState(long contextId, DateTime? date)
    {
        try
        {
            // A failure in GetState or in hashing yields "" instead of an exception, so a failing
            // source is stored and compared as an ordinary non-null hash.
            return Hashing.ObjectHashing.HashObject(await GetState(contextId, date));
        }
        catch (Exception)
        {
            return "";
        }
    }

    public async Task Initialize(long contextId, DateTime? date)
    {
        var key = GetKey();
        var state = await GetHashedState(contextId, date);
        // Only the first Initialize for a key records a baseline; later calls keep it even if the
        // data has moved on.
        lock (_context) if (!_context.ContainsKey(key)) _context.Add(key, state);
    }

    public async Task<bool> StateChanged(long contextId, DateTime? date)
    {
        var key = GetKey();
        var data = await GetHashedState(contextId, date);
        bool changed;
        lock (_context)
        {
            // The indexer throws KeyNotFoundException if Initialize never ran for this key. A null
            // baseline never counts as a change, but it is still overwritten with the current
            // hash.
            changed = _context[key] is not null && _context[key] != data;

            _context[key] = data;
        }

        // Runs after the lock is left, with an empty client id and the caller's context and date.
        if (changed) Release("", contextId, date);

        return changed;
    }

    public override async Task<object?> StateChangeData(long contextId, DateTime? date)
    {
        // Storing the current hash makes the data handed out the baseline for the next
        // StateChanged, so only a later change signals again.
        var state = await GetHashedState(contextId, date);
        lock (_context) _context[GetKey()] = state;
        return await PerformList();
    }

    public async Task Finalize(long contextId, DateTime? date)
    {
    }

    public virtual async Task<int> Count()
    {
        // For example, in List mode with three stored items the result is 3. Any mode other than
        // List or Direct throws.
        if (_countMode == CountMode.List) return (await List()).Count();
        if (_countMode == CountMode.Direct) return await PerformCount();
        throw new NotImplementedException();
    }

    public virtual async Task<T?> New(string name)
    {
        return await PerformNew(name);
    }

    public virtual async Task<T?> Get(long id)
    {
        try
        {
            if (SupportsGet()) return await PerformGet(id);
            return SelectSingle(id, await List());
        }
        catch (NotImplementedException)
        {
            // A NotImplementedException raised inside the try lands here and retries by scanning
            // the whole list with SelectSingle.
            return SelectSingle(id, await List());
        }
    }

    public virtual async Task<IEnumerable<T>> List()
    {
        return await PerformList();
    }

    public virtual async Task<IEnumerable<T>> PagedList(int page, int pageSize)
    {
        return await PerformPagedList(page, pageSize);
    }

    public virtual async Task<IEnumerable<T>> Add(string clientId, IEnumerable<T> data)
    {
        var result = await PerformAdd(data);
        // Reached only if PerformAdd completes; a throwing hook skips Release. Context id 0 and
        // the current local time are passed.
        Release(clientId, 0, DateTime.Now);
        return result;
    }

    public virtual async Task<IEnumerable<T>> Update(string clientId, IEnumerable<T> data)
    {
        var result = await PerformUpdate(data);
        Release(clientId, 0, DateTime.Now);
        return result;
    }

    public virtual async Task Delete(string clientId, IEnumerable<long> ids)
    {
        await PerformDelete(ids);
        Release(clientId, 0, DateTime.Now);
    }

    public virtual bool IsPeriodicCheck()
    {
        return false;
    }

    /// <summary>
    /// Being static in a generic class, there is one dictionary per closed T, shared by all
    /// instances of that T and keyed by GetKey.
    /// </summary>
    static Dictionary<string, string?> _context = new();
}
