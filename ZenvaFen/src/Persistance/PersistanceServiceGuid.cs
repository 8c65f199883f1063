/*
 * Same service base as the long-keyed one, but items are identified by Guid. State tracking still
 * takes a long context id and a date. Public calls forward to protected Perform hooks, and only
 * PerformList has a non-throwing default. Writes are followed by Release. A hash of the current
 * data is kept per GetKey in a static dictionary: Initialize seeds it, StateChanged tests and
 * replaces it, and StateChangeData resets it before handing out the list.
 */
using ZenvaFen.Dependency;

namespace ZenvaFen.Persistance;

public class PersistanceServiceGuid<T> : PersistanceService, IDataService<T, Guid>, IStatusService
{
    /// <summary>
    /// Default throws, so Get can only fall back to scanning List when a subclass overrides this.
    /// </summary>
    protected virtual T SelectSingle(Guid id, IEnumerable<T> data)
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

    protected virtual async Task<T> PerformGet(Guid id)
    {
        throw new NotImplementedException();
    }

    protected virtual async Task<IEnumerable<T>> PerformList()
    {
        // Empty by default, so Count in List mode returns 0 and the hashed state is that of an
        // empty sequence.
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

    protected virtual async Task PerformDelete(IEnumerable<Guid> ids)
    {
        throw new NotImplementedException();
    }

    protected virtual async Task<object?> GetState(long contextId, DateTime? date)
    {
        // A subclass that declares its own PerformPagedList is fingerprinted by a single page
        // large enough to hold every item, so changes anywhere in the data are seen.
        if (SupportsPagedList()) return await PerformPagedList(0, int.MaxValue);
        return await PerformList();
    }

    protected virtual async Task<string?> GetHashedState(long contextId, DateTime? date)
    {
        try
        {
            return Hashing.ObjectHashing.HashObject(await GetState(contextId, date));
        }
        catch (Exception)
        {
            // Swallowing every exception means a broken source hashes to "", which later compares
            // like any other value.
            return "";
        }
    }

    public async Task Initialize(long contextId, DateTime? date)
    {
        var key = GetKey();
        var state = await GetHashedState(contextId, date);
        // Seeds the baseline once per key; a repeated Initialize does not refresh it.
        lock (_context) if (!_context.ContainsKey(key)) _context.Add(key, state);
    }

    public async Task<bool> StateChanged(long contextId, DateTime? date)
    {
        var key = GetKey();
        var data = await GetHashedState(contextId, date);
        bool changed;
        lock (_context)
        {
            // The entry must already exist, or the indexer throws KeyNotFoundException. A stored
            // null suppresses the report but is replaced here.
            changed = _context[key] is not null && _context[key] != data;

            _context[key] = data;
        }

        // Called outside the lock with an empty client id, and only when a change was detected.
        if (changed) Release("", contextId, date);

        return changed;
    }

    public override async Task<object?> StateChangeData(long contextId, DateTime? date)
    {
        // Storing the current hash keeps the next StateChanged from reporting this same change
        // again after clients have fetched the data, while a later change is still reported.
        var state = await GetHashedState(contextId, date);
        lock (_context) _context[GetKey()] = state;
        return await PerformList();
    }

    public async Task Finalize(long contextId, DateTime? date)
    {
    }

    public virtual async Task<int> Count()
    {
        if (_countMode == CountMode.List) return (await List()).Count();
        // Direct mode needs PerformCount overridden; List mode instead loads the full list and
        // counts it.
        if (_countMode == CountMode.Direct) return await PerformCount();
        throw new NotImplementedException();
    }

    public virtual async Task<T?> New(string name)
    {
        return await PerformNew(name);
    }

    public virtual async Task<T?> Get(Guid id)
    {
        try
        {
            // SupportsGet is a reflection check on whether the runtime type itself declares
            // PerformGet.
            if (SupportsGet()) return await PerformGet(id);
            return SelectSingle(id, await List());
        }
        catch (NotImplementedException)
        {
            // Falls back to a full-list scan when PerformGet or SelectSingle raised
            // NotImplementedException inside the try.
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
        // Not reached if PerformAdd throws. Context id 0 and DateTime.Now are passed with the
        // caller's client id.
        Release(clientId, 0, DateTime.Now);
        return result;
    }

    public virtual async Task<IEnumerable<T>> Update(string clientId, IEnumerable<T> data)
    {
        var result = await PerformUpdate(data);
        Release(clientId, 0, DateTime.Now);
        return result;
    }

    public virtual async Task Delete(string clientId, IEnumerable<Guid> ids)
    {
        await PerformDelete(ids);
        Release(clientId, 0, DateTime.Now);
    }

    public virtual bool IsPeriodicCheck()
    {
        return false;
    }

    /// <summary>
    /// Each closed PersistanceServiceGuid&lt;T&gt; has its own static dictionary, separate from the
    /// long-keyed class's.
    /// </summary>
    static Dictionary<string, string?> _context = new();
}
