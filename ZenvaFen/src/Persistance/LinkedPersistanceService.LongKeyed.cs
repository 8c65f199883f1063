/*
 * Provides a base for services that store records of type T under a long link id, routing Add,
 * Update, Delete, Get, List and Count to overridable Perform hooks. Change detection hashes the
 * data for a context and keeps that hash in a static dictionary keyed by service key and context
 * id. Initialize records the first hash, StateChanged compares it with a fresh one and replaces
 * it, and StateChangeData refreshes it before returning the data to broadcast. Writes and detected
 * changes start a Release whose task is not awaited.
 */
using System.Security.Cryptography;
using System.Threading.Tasks;
using System;
using ZenvaFen.Dependency;
using System.Collections.Generic;
using System.Linq;

namespace ZenvaFen.Persistance
{
    public abstract class LinkedPersistanceService<T> : LinkedPersistanceService, ILinkedDataService<T, long>, IStatusService
    {
        /// <summary>
        /// Static inside a generic class, so each closed type T gets its own dictionary; services
        /// sharing T are kept apart by the key prefix, e.g. a key of "items" and context 42 gives
        /// "items_42".
        /// </summary>
        private static Dictionary<string, string> _context = new Dictionary<string, string>();

        protected virtual T SelectSingle(long id, IEnumerable<T> data)
        {
            throw new System.NotImplementedException();
        }

        protected virtual async Task<int> PerformCount(long linkId)
        {
            throw new System.NotImplementedException();
        }

        protected virtual async Task<T> PerformNew(string name, long linkId)
        {
            throw new System.NotImplementedException();
        }

        protected virtual async Task<T> PerformGet(long id)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The default returns an empty array, so GetState, List and list-mode Count yield nothing
        /// until this is overridden.
        /// </summary>
        protected virtual async Task<IEnumerable<T>> PerformList(long linkId)
        {
            return new T[] { };
        }

        protected virtual async Task<IEnumerable<T>> PerformPagedList(long linkId, int page, int pageSize)
        {
            throw new System.NotImplementedException();
        }

        protected virtual async Task<IEnumerable<T>> PerformAdd(IEnumerable<T> data, long linkId)
        {
            throw new System.NotImplementedException();
        }

        protected virtual async Task<IEnumerable<T>> PerformUpdate(IEnumerable<T> data, long linkId)
        {
            throw new System.NotImplementedException();
        }

        protected virtual async Task PerformDelete(IEnumerable<long> ids, long linkId)
        {
            throw new System.NotImplementedException();
        }

        protected virtual async Task<object> GetState(long contextId, DateTime? date)
        {
            // One page holding every record is hashed when paging is supported, so a change to any
            // record is noticed.
            if (SupportsPagedList())
                return await PerformPagedList(contextId, 0, int.MaxValue);

            return await PerformList(contextId);
        }

        /// <summary>
        /// Any failure while reading or hashing the state returns an empty string instead of
        /// throwing, so the comparisons in StateChanged and Initialize never see an exception from
        /// here.
        /// </summary>
        protected virtual async Task<string> GetHashedState(long contextId, DateTime? date)
        {
            try
            {
                return Hashing.ObjectHashing.HashObject(await GetState(contextId, date));

            }
            catch(Exception)
            {
                return "";
            }
        }

        public async Task Initialize(long contextId, DateTime? date)
        {
            var key = $"{GetKey()}_{contextId}";
            // Hashing runs outside the lock, and the entry is added only when absent, so a
            // repeated Initialize keeps the first hash.
            var state = await GetHashedState(contextId, date);
            lock (_context)
                if (!(_context.ContainsKey(key)))
                    _context.Add(key, state);

        }

        public async Task<bool> StateChanged(long contextId, DateTime? date)
        {
            var key = $"{GetKey()}_{contextId}";
            var data = await GetHashedState(contextId, date);


            // A null entry makes the first comparison after it report no change.
            bool result;
            lock (_context)
            {
                // Initialize must have run for this key first, because the indexer read throws
                // KeyNotFoundException for a missing key.
                result = _context[key] != null && _context[key] != data;
                _context[key] = data;
            }
            // The release task is discarded, so the caller gets the result without waiting for
            // listeners, and exceptions from it are not observed here.
            if (result)
                _ = Release("", contextId, date, false);
            return result;
        }

        public override async Task<object> StateChangeData(long contextId, DateTime? date)
        {
            // Stores the current hash so the next StateChanged reports no change for data already
            // broadcast, but still reports a later change.
            var state = await GetHashedState(contextId, date);
            lock (_context)
                _context[$"{GetKey()}_{contextId}"] = state;
            // When a parent must be specified, listeners receive a null payload instead of the
            // list, though the stored hash is still refreshed.
            if (MustSpecifyParent())
                return null;
            return await PerformList(contextId);
        }

        public async Task Finalize(long contextId, DateTime? date)
        {
        }

        public async Task<int> Count(long linkId)
        {
            return await Count("", linkId);
        }

        public async Task<int> Count(string clientId, long linkId)
        {
            // List mode loads every record and counts them; Direct mode, the default set in
            // PersistanceService, asks PerformCount, which throws unless overridden.
            switch (_countMode)
            {
                case CountMode.List:
                    return (await List(clientId, linkId)).Count();
                case CountMode.Direct:
                    return await PerformCount(linkId);
                default:
                    throw new NotImplementedException();
            }
        }

        public async Task<T> New(string name, long linkId)
        {
            return await PerformNew(name, linkId);
        }

        public async Task<T> Get(long id, long linkId)
        {

            // PerformGet is used only when SupportsGet is true; a NotImplementedException from it
            // falls back to picking the id out of the full list with SelectSingle.
            try
            {
                if (SupportsGet())
                    return await PerformGet(id);
                return SelectSingle(id, await List(linkId));
            }
            catch (NotImplementedException)
            {

                return SelectSingle(id, await List(linkId));
            }
        }


        public async Task<IEnumerable<T>> List(long linkId)
        {
            return await List("", linkId);
        }

        /// <summary>
        /// The client id plays no part in the result, which depends only on linkId.
        /// </summary>
        public async Task<IEnumerable<T>> List(string clientId, long linkId)
        {
            return await PerformList(linkId);
        }

        public async Task<IEnumerable<T>> PagedList(long linkId, int page, int pageSize)
        {
            return await PerformPagedList(linkId, page, pageSize);
        }

        public async Task<IEnumerable<T>> Add(string clientId, IEnumerable<T> data, long linkId)
        {
            // Release starts only after the write has finished, stamped with the current local
            // time.
            var result = await PerformAdd(data, linkId);
            _ = Release(clientId, linkId, DateTime.Now, false);
            return result;
        }

        public async Task<IEnumerable<T>> Update(string clientId, IEnumerable<T> data, long linkId)
        {
            var result = await PerformUpdate(data, linkId);
            _ = Release(clientId, linkId, DateTime.Now, false);
            return result;
        }

        public async Task Delete(string clientId, IEnumerable<long> ids, long linkId)
        {
            await PerformDelete(ids, linkId);
            _ = Release(clientId, linkId, DateTime.Now, false);
        }

        public virtual bool IsPeriodicCheck()
        {
            return false;
        }
    }
}
