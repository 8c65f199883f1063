/*
 * Serves fixed data for the IDataService contract with object entities and long ids. Each call
 * builds new anonymous objects stamped with DateTime.Now and keeps no state, so no call changes
 * what later calls return. None of the async methods awaits anything, so each task completes at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace ZenvaFen.Dependency
{
    public class ExampleDataSource : IDataService<object, long>
    {
        public async Task<int> Count()
        {
            // Fixed at 20, whatever List returns.
            return 20;
        }

        public async Task<object> New(string name)
        {
            return new { Id = 1, Name =  name, Added = DateTime.Now };
        }

        public async Task<IEnumerable<object>> List()
        {
            return new [] {
                new { Id = 1, Name = "Example response entry 1", Added = DateTime.Now },
                new { Id = 2, Name = "Example response entry 2", Added = DateTime.Now },
                new { Id = 3, Name = "Example response entry 3", Added = DateTime.Now }
            };
        }

        /// <summary>
        /// The page and pageSize values are ignored, so every page holds the same three entries.
        /// </summary>
        public async Task<IEnumerable<object>> PagedList(int page, int pageSize)
        {
            return new[] {
                new { Id = 1, Name = "Example response entry 1", Added = DateTime.Now },
                new { Id = 2, Name = "Example response entry 2", Added = DateTime.Now },
                new { Id = 3, Name = "Example response entry 3", Added = DateTime.Now }
            };
        }

        /// <summary>
        /// Returns entry 1 for any fileId.
        /// </summary>
        public async Task<object> Get(long fileId)
        {
            return new { Id = 1, Name = "Example response entry 1", Added = DateTime.Now };
        }

        public async Task<IEnumerable<object>> Add(string clientId, IEnumerable<object> items)
        {
            // Returns the given items unchanged, and clientId is not used.
            return items;
        }

        public async Task<IEnumerable<object>> Update(string clientId, IEnumerable<object> items)
        {
            return items;
        }

        /// <summary>
        /// Removes nothing, and the ids are not read.
        /// </summary>
        public async Task Delete(string clientId, IEnumerable<long> ids)
        { }

        public async Task Release(string clientId)
        { }

        public async Task Release(string clientId, long contextId, DateTime? date)
        { }
    }
}
