/*
 * Forwards LISS operations to the service. These cover consumption records (count, full and paged
 * lists, get, new, batch add and update, immediate sync and validation, file removal, delete),
 * their error logs, the available configs, the config ids linked to a consumption, and its
 * timetable structure. Every method creates its own ServicesClient for LISSClient, awaits one call
 * and disposes the client, so no state is held here between calls. Arguments are passed through
 * without checks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class LISS
    {
        public static async Task<int> LISSConsumptionCount()
        {
            var count = 0;
            using (var client = new ServicesClient<LISSClient>())
            {
                count = await client.GetClient().LISS_LISSConsumptionCountAsync();
            }
            return count;
        }
        public static async Task<IEnumerable<LISSConsumption>> LISSConsumptionList()
        {
            var list = default(IEnumerable<LISSConsumption>);
            using (var client = new ServicesClient<LISSClient>())
            {
                list = await client.GetClient().LISS_LISSConsumptionListAsync();
            }
            return list;
        }
        /// <summary>
        /// pageIndex and pageSize go to the service as given. No range check or default is applied
        /// here, so their meaning, such as whether the first page is 0, is decided by the service.
        /// </summary>
        public static async Task<IEnumerable<LISSConsumption>> LISSConsumptionPagedList(int pageIndex, int pageSize)
        {
            var list = default(IEnumerable<LISSConsumption>);
            using (var client = new ServicesClient<LISSClient>())
            {
                list = await client.GetClient().LISS_LISSConsumptionPagedListAsync(pageIndex, pageSize);
            }
            return list;
        }
        public static async Task<LISSConsumption> LISSConsumptionGet(int id)
        {
            var item = default(LISSConsumption);
            using (var client = new ServicesClient<LISSClient>())
            {
                item = await client.GetClient().LISS_LISSConsumptionGetAsync(id);
            }
            return item;
        }
        public static async Task<LISSConsumption> LISSConsumptionNew()
        {
            var item = default(LISSConsumption);
            using (var client = new ServicesClient<LISSClient>())
            {
                item = await client.GetClient().LISS_LISSConsumptionNewAsync();
            }
            return item;
        }
        /// <summary>
        /// The batch is forwarded as one request. The IEnumerable argument is handed over as-is,
        /// without being materialized here.
        /// </summary>
        public static async Task<IEnumerable<LISSConsumption>> LISSConsumptionAdd(IEnumerable<LISSConsumption> consumptions)
        {
            var items = default(IEnumerable<LISSConsumption>);
            using (var client = new ServicesClient<LISSClient>())
            {
                items = await client.GetClient().LISS_LISSConsumptionAddAsync(consumptions);
            }
            return items;
        }
        public static async Task<IEnumerable<LISSConsumption>> LISSConsumptionUpdate(IEnumerable<LISSConsumption> consumptions)
        {
            var items = default(IEnumerable<LISSConsumption>);
            using (var client = new ServicesClient<LISSClient>())
            {
                items = await client.GetClient().LISS_LISSConsumptionUpdateAsync(consumptions);
            }
            return items;
        }
        /// <summary>
        /// ImmediateSync, ImmediateValidation, RemoveFiles and Delete each take a consumption id
        /// and return nothing. When the task completes, that only means the service call has
        /// returned.
        /// </summary>
        public static async Task LISSConsumptionImmediateSync(int id)
        {
            using (var client = new ServicesClient<LISSClient>())
            {
                await client.GetClient().LISS_LISSConsumptionImmediateSyncAsync(id);
            }
        }
        public static async Task LISSConsumptionImmediateValidation(int id)
        {
            using (var client = new ServicesClient<LISSClient>())
            {
                await client.GetClient().LISS_LISSConsumptionImmediateValidationAsync(id);
            }
        }

        public static async Task LISSConsumptionRemoveFiles(int id)
        {
            using (var client = new ServicesClient<LISSClient>())
            {
                await client.GetClient().LISS_LISSConsumptionRemoveFilesAsync(id);
            }
        }
        public static async Task LISSConsumptionDelete(int id)
        {
            using (var client = new ServicesClient<LISSClient>())
            {
                await client.GetClient().LISS_LISSConsumptionDeleteAsync(id);
            }
        }

        /// <summary>
        /// Counts the error-log entries for the id. For paging, this count can be combined with
        /// pageSize: for example, 45 entries at a pageSize of 20 gives 3 pages for LissErrorLogs.
        /// </summary>
        public static async Task<int> CountLissErrorLog(int id)
        {
            var count = 0;
            using (var client = new ServicesClient<LISSClient>())
            {
                count = await client.GetClient().LISS_CountLissErrorLogAsync(id);
            }
            return count;
        }

        public static async Task<ICollection<SIFErrorLog>> LissErrorLogs(int id, int pageIndex, int pageSize)
        {
            // The empty array is overwritten by the service result. A failed call never returns
            // it, because the exception leaves the method.
            ICollection<SIFErrorLog> items = new SIFErrorLog[] { };
            using (var client = new ServicesClient<LISSClient>())
            {
                items = await client.GetClient().LISS_LissErrorLogsAsync(id, pageIndex, pageSize);
            }
            return items;
        }

        public static async Task<ICollection<LISSConfig>> GetLISSConfigs()
        {
            ICollection<LISSConfig> items = new LISSConfig[] { };
            using (var client = new ServicesClient<LISSClient>())
            {
                items = await client.GetClient().LISS_GetLISSConfigsAsync();
            }
            return items;
        }
        /// <summary>
        /// Reads the config ids for a consumption. UpdateLISSConsumptionConfig sends an id set for
        /// the same consumption id, so the two can be used as a read-then-write pair.
        /// </summary>
        public static async Task<IEnumerable<int>> GetLISSConsumptionConfigIds(int lissConsumptionId)
        {
            IEnumerable<int> items = new int[] { };
            using (var client = new ServicesClient<LISSClient>())
            {
                items = await client.GetClient().LISS_GetLISSConsumptionConfigIdsAsync(lissConsumptionId);
            }
            return items;
        }

        /// <summary>
        /// The id sequence is passed unchanged, so an empty sequence or repeated ids reach the
        /// service exactly as given.
        /// </summary>
        public static async Task UpdateLISSConsumptionConfig(int lissConsumptionId, IEnumerable<int> lissConfigIds)
        {
            using (var client = new ServicesClient<LISSClient>())
            {
                await client.GetClient().LISS_UpdateLISSConsumptionConfigAsync(lissConsumptionId, lissConfigIds);
            }
        }

        /// <summary>
        /// The service operation is named LISS_GetLISSConsumptionTimetableStructureAsync, which
        /// differs from this wrapper's shorter name.
        /// </summary>
        public static async Task<ICollection<TimetableStructure>> GetTimetableStructure(int lissConsumptionId)
        {
            ICollection<TimetableStructure> items = new TimetableStructure[] { };
            using (var client = new ServicesClient<LISSClient>())
            {
                items = await client.GetClient().LISS_GetLISSConsumptionTimetableStructureAsync(lissConsumptionId);
            }
            return items;
        }
    }
}
