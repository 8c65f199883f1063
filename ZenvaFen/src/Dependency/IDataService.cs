/*
 * Generic data contract over items T keyed by U: a count, full and paged lists, a single get,
 * creating a named item, batch add, update and delete tagged with a client id, and two release
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace ZenvaFen.Dependency
{
    public interface IDataService<T, U>
    {
        Task<int> Count();
        Task<IEnumerable<T>> List();
        Task<IEnumerable<T>> PagedList(int page, int pageSize);

        Task<T> Get(U id);

        Task<T> New(string name);

        Task<IEnumerable<T>> Add(string clientId, IEnumerable<T> items);
        Task<IEnumerable<T>> Update(string clientId, IEnumerable<T> items);
        Task Delete(string clientId, IEnumerable<U> ids);
        Task Release(string clientId);
        Task Release(string clientId, long contextId, DateTime? date);
    }
}
