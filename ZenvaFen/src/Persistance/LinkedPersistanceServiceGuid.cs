/*
 * Serves records of T keyed by Guid within a long link or context id, with subclasses overriding
 * the Perform hooks that the public methods call. Add, Update and Delete call Release only after
 * their hook returns. Change detection keeps one hash per "GetKey()_contextId" in a static
 * dictionary. Initialize must seed a key before StateChanged compares against it, and
 * StateChangeData refreshes that baseline.
 */
using ZenvaFen.Hashing;
using ZenvaFen.Dependency;
using ZenvaFen.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZenvaFen.Persistance;

public abstract class LinkedPersistanceServiceGuid<T> : LinkedPersistanceService, ILinkedDataService<T, Guid>, IStatusService
{
    /// <summary>
    /// Static in a generic class, so all instances with the same T share it; every access is under
    /// a lock on the dictionary itself.
    /// </summary>
    static Dictionary<string, string> _context = [];

    /// <summary>
    /// Used by Get to pick one record out of a full list when no direct lookup is available.
    /// </summary>
    protected virtual T SelectSingle(Guid id, IEnumerable<T> data) => throw new NotImplementedException();

    protected virtual async Task<int> PerformCount(long linkId) => throw new NotImplementedException();

    protected virtual async Task<T> PerformNew(string name, long linkId) => throw new NotImplementedException();

    protected virtual async Task<T> PerformGet(Guid id) => throw new NotImplementedException();

    /// <summary>
    /// Unlike the other hooks, this default returns an empty sequence rather than throwing, so
    /// list-based paths still work when it is not overridden.
    /// </summary>
    protected virtual async Task<IEnumerable<T>> PerformList(long linkId) => new T[0];

    protected virtual async Task<IEnumerable<T>> PerformPagedList(long linkId, int page, int pageSize) => throw new NotImplementedException();

    protected virtual async Task<IEnumerable<T>> PerformAdd(IEnumerable<T> data, long linkId) => throw new NotImplementedException();

    protected virtual async Task<IEnumerable<T>> PerformUpdate(IEnumerable<T> data, long linkId) => throw new NotImplementedException();

    protected virtual async Task PerformDelete(IEnumerable<Guid> ids, long linkId) => throw new NotImplementedException();

    protected virtual async Task<object> GetState(long contextId, DateTime? date)
    {
        // One page holding every record is hashed when paging is supported, so a change to any
        // record is detected.
        if (SupportsPagedList()) return await PerformPagedList(contextId, 0, int.MaxValue);
        return await PerformList(contextId);
    }

    /// <summary>
    /// Any failure while loading or hashing yields "", so two failing reads compare equal and no
    /// change is reported.
    /// </summary>
    protected virtual async Task<string> GetHashedState(long contextId, DateTime? date)
    {
        try
        {
            var state = await GetState(contextId, date);
            return ObjectHashing.HashObject(state);
        }
        catch (Exception)
        {
            return "";
        }
    }

    public async Task Initialize(long contextId, DateTime? date)
    {
        var key = $"{GetKey()}_{contextId}";
        var state = await GetHashedState(contextId, date);
        // Adds only a missing key, so calling Initialize again keeps the first baseline rather
        // than overwriting it.
        lock (_context) if (!_context.ContainsKey(key)) _context.Add(key, state);
    }

    public async Task<bool> StateChanged(long contextId, DateTime? date)
    {
        var key = $"{GetKey()}_{contextId}";
        var data = await GetHashedState(contextId, date);
        // A key never seeded by Initialize makes this indexer throw; a null entry makes the
        // first check after it report no change and only reseed the hash.
        bool result;
        lock (_context)
        {
            result = _context[key] == null ? false : _context[key] == data ? false : true;
            _context[key] = data;
        }
        // Release gets an empty client id here because the change came from a state check rather
        // than from a client's write.
        if (result) Release("", contextId, date);
        return result;
    }

    public override async Task<object> StateChangeData(long contextId, DateTime? date)
    {
        // Storing the current hash here makes the data handed out the baseline for the next
        // StateChanged call, so a later change is still reported.
        var state = await GetHashedState(contextId, date);
        lock (_context) _context[$"{GetKey()}_{contextId}"] = state;
        if (MustSpecifyParent()) return null;
        return await PerformList(contextId);
    }

    /// <summary>
    /// Does nothing, so the stored hash for the key stays in the shared dictionary.
    /// </summary>
    public async Task Finalize(long contextId, DateTime? date) { }

    public async Task<int> Count(long linkId) => await Count("", linkId);

    /// <summary>
    /// In List mode the count comes from loading every record, and clientId reaches List, which
    /// ignores it. Direct mode asks the hook, and any other mode throws.
    /// </summary>
    public async Task<int> Count(string clientId, long linkId) => _countMode switch
    {
        CountMode.List => (await List(clientId, linkId)).Count(),
        CountMode.Direct => await PerformCount(linkId),
        _ => throw new NotImplementedException()
    };

    public async Task<T> New(string name, long linkId) => await PerformNew(name, linkId);

    /// <summary>
    /// When the direct lookup is unsupported, or its hook still throws NotImplementedException, the
    /// record is found by listing everything for linkId and selecting by id.
    /// </summary>
    public async Task<T> Get(Guid id, long linkId)
    {
        try
        {
            if (SupportsGet())
                return await PerformGet(id);
            else
                return SelectSingle(id, await List(linkId));
        }
        catch (NotImplementedException)
        {
            return SelectSingle(id, await List(linkId));
        }
    }

    public async Task<IEnumerable<T>> List(long linkId) => await List("", linkId);

    public async Task<IEnumerable<T>> List(string clientId, long linkId) => await PerformList(linkId);

    public async Task<IEnumerable<T>> PagedList(long linkId, int page, int pageSize) => await PerformPagedList(linkId, page, pageSize);

    public async Task<IEnumerable<T>> Add(string clientId, IEnumerable<T> data, long linkId)
    {
        // If the hook throws, Release is skipped and the exception propagates to the caller.
        var result = await PerformAdd(data, linkId);
        Release(clientId, linkId, DateTime.Now);
        return result;
    }

    public async Task<IEnumerable<T>> Update(string clientId, IEnumerable<T> data, long linkId)
    {
        var result = await PerformUpdate(data, linkId);
        Release(clientId, linkId, DateTime.Now);
        return result;
    }

    public async Task Delete(string clientId, IEnumerable<Guid> ids, long linkId)
    {
        await PerformDelete(ids, linkId);
        Release(clientId, linkId, DateTime.Now);
    }

    public virtual bool IsPeriodicCheck() => false;
}
