/*
 * Static async wrappers each open their own ServicesClient<SIFClient>, await one SIF_ service call
 * through GetClient(), and return the result after the client is disposed. The class has no
 * fields, so calls share no state and there is no required call order. The operations cover four
 * kinds of records: integrated applications, their sessions, consumptions and error logs. Most
 * record kinds have a count, a full list and a paged list, alongside get, new, add, update and
 * delete calls.
 */
using BrataZo.Services;

namespace BrataZo.Client
{
    public class SIF
    {
        /// <summary>
        /// The 0 initializer is always replaced by the awaited result, or the method throws, so 0
        /// never stands for a failed call.
        /// </summary>
        public static async Task<int> SIFCount()
        {
            var count = 0;

            // The using block disposes the client only after the awaited call completes, on
            // success or on exception; nothing catches, so service errors reach the caller.
            using (var client = new ServicesClient<SIFClient>())
            {
                count = await client.GetClient().SIF_SIFCountAsync();
            }

            return count;
        }

        public static async Task<IEnumerable<SIFIntegratedApplication>> SIFList()
        {
            // Declared outside the using block so the value outlives the disposed client, the
            // pattern every method below repeats.
            IEnumerable<SIFIntegratedApplication> applications;

            using (var client = new ServicesClient<SIFClient>())
            {
                applications = await client.GetClient().SIF_SIFListAsync();
            }

            return applications;
        }

        /// <summary>
        /// pageIndex and pageSize are forwarded unchecked; whether paging starts at zero or one,
        /// and any size limit, is decided by the service rather than here.
        /// </summary>
        public static async Task<IEnumerable<SIFIntegratedApplication>> SIFPagedList(int pageIndex, int pageSize)
        {
            IEnumerable<SIFIntegratedApplication> applications;

            using (var client = new ServicesClient<SIFClient>())
            {
                applications = await client.GetClient().SIF_SIFPagedListAsync(pageIndex, pageSize);
            }

            return applications;
        }

        public static async Task<SIFIntegratedApplication> SIFGet(int id)
        {
            SIFIntegratedApplication application;

            using (var client = new ServicesClient<SIFClient>())
            {
                application = await client.GetClient().SIF_SIFGetAsync(id);
            }

            return application;
        }

        /// <summary>
        /// The returned instance is built by the service call rather than constructed locally.
        /// </summary>
        public static async Task<SIFIntegratedApplication> SIFNew()
        {
            SIFIntegratedApplication application;

            using (var client = new ServicesClient<SIFClient>())
            {
                application = await client.GetClient().SIF_SIFNewAsync();
            }

            return application;
        }

        /// <summary>
        /// The sequence is passed through as is, with no ToArray as in the SSO wrappers, and the
        /// collection the service returns is what the caller gets back, not the input.
        /// </summary>
        public static async Task<IEnumerable<SIFIntegratedApplication>> SIFAdd(IEnumerable<SIFIntegratedApplication> applications)
        {
            IEnumerable<SIFIntegratedApplication> ret;

            using (var client = new ServicesClient<SIFClient>())
            {
                ret = await client.GetClient().SIF_SIFAddAsync(applications);
            }

            return ret;
        }

        public static async Task<IEnumerable<SIFIntegratedApplication>> SIFUpdate(IEnumerable<SIFIntegratedApplication> applications)
        {
            IEnumerable<SIFIntegratedApplication> ret;

            using (var client = new ServicesClient<SIFClient>())
            {
                ret = await client.GetClient().SIF_SIFUpdateAsync(applications);
            }

            return ret;
        }

        /// <summary>
        /// Nothing is returned; the task completing without an exception is the only sign of
        /// success.
        /// </summary>
        public static async Task SIFDelete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<SIFClient>())
            {
                await client.GetClient().SIF_SIFDeleteAsync(ids);
            }
        }

        /// <summary>
        /// Sessions are selected by a string application key rather than by an integer id.
        /// </summary>
        public static async Task<IEnumerable<SIFApplicationSession>> SIFSessionList(string applicationKey)
        {
            IEnumerable<SIFApplicationSession> ret;

            using (var client = new ServicesClient<SIFClient>())
            {
                ret = await client.GetClient().SIF_SIFSessionListAsync(applicationKey);
            }

            return ret;
        }

        /// <summary>
        /// Session ids are long, while application and consumption ids are int, so these id lists
        /// are not interchangeable.
        /// </summary>
        public static async Task SIFSessionDelete(IEnumerable<long> ids)
        {
            using (var client = new ServicesClient<SIFClient>())
            {
                await client.GetClient().SIF_SIFSessionDeleteAsync(ids);
            }
        }

        public static async Task<int> SIFConsumptionCount()
        {
            var count = 0;

            using (var client = new ServicesClient<SIFClient>())
            {
                count = await client.GetClient().SIF_SIFConsumptionCountAsync();
            }

            return count;
        }

        public static async Task<IEnumerable<SIFConsumption>> SIFConsumptionList()
        {
            IEnumerable<SIFConsumption> ret;

            using (var client = new ServicesClient<SIFClient>())
            {
                ret = await client.GetClient().SIF_SIFConsumptionListAsync();
            }

            return ret;
        }

        public static async Task<IEnumerable<SIFConsumption>> SIFConsumptionPagedList(int pageIndex, int pageSize)
        {
            IEnumerable<SIFConsumption> ret;

            using (var client = new ServicesClient<SIFClient>())
            {
                ret = await client.GetClient().SIF_SIFConsumptionPagedListAsync(pageIndex, pageSize);
            }

            return ret;
        }

        public static async Task<SIFConsumption> SIFConsumptionGet(int id)
        {
            SIFConsumption ret;

            using (var client = new ServicesClient<SIFClient>())
            {
                ret = await client.GetClient().SIF_SIFConsumptionGetAsync(id);
            }

            return ret;
        }

        public static async Task<SIFConsumption> SIFConsumptionNew()
        {
            SIFConsumption ret;

            using (var client = new ServicesClient<SIFClient>())
            {
                ret = await client.GetClient().SIF_SIFConsumptionNewAsync();
            }

            return ret;
        }

        public static async Task<IEnumerable<SIFConsumption>> SIFConsumptionAdd(IEnumerable<SIFConsumption> consumptions)
        {
            IEnumerable<SIFConsumption> ret;

            using (var client = new ServicesClient<SIFClient>())
            {
                ret = await client.GetClient().SIF_SIFConsumptionAddAsync(consumptions);
            }

            return ret;
        }

        public static async Task<IEnumerable<SIFConsumption>> SIFConsumptionUpdate(IEnumerable<SIFConsumption> consumptions)
        {
            IEnumerable<SIFConsumption> ret;

            using (var client = new ServicesClient<SIFClient>())
            {
                ret = await client.GetClient().SIF_SIFConsumptionUpdateAsync(consumptions);
            }

            return ret;
        }

        public static async Task SIFConsumptionDelete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<SIFClient>())
            {
                await client.GetClient().SIF_SIFConsumptionDeleteAsync(ids);
            }
        }

        /// <summary>
        /// Acts on one consumption by id and returns nothing, so the caller learns only whether the
        /// call completed or threw.
        /// </summary>
        public static async Task SIFConsumptionImmediateSync(int id)
        {
            using (var client = new ServicesClient<SIFClient>())
            {
                await client.GetClient().SIF_SIFConsumptionImmediateSyncAsync(id);
            }
        }

        /// <summary>
        /// Same shape as SIFConsumptionImmediateSync: a single id in, no value out.
        /// </summary>
        public static async Task SIFConsumptionRemoveFiles(int id)
        {
            using (var client = new ServicesClient<SIFClient>())
            {
                await client.GetClient().SIF_SIFConsumptionRemoveFilesAsync(id);
            }
        }

        /// <summary>
        /// Takes the same id that SIFErrorLogs pages through, so the count can size that paging.
        /// </summary>
        public static async Task<int> CountSIFErrorLog(int id)
        {
            var count = 0;

            using (var client = new ServicesClient<SIFClient>())
            {
                count = await client.GetClient().SIF_CountSIFErrorLogAsync(id);
            }

            return count;
        }

        public static async Task<ICollection<SIFErrorLog>> SIFErrorLogs(int id, int pageIndex, int pageSize)
        {
            // The empty collection is overwritten by the service result; if the call throws, the
            // exception propagates and this empty value is never returned.
            ICollection<SIFErrorLog> ret = [];

            using (var client = new ServicesClient<SIFClient>())
            {
                ret = await client.GetClient().SIF_SIFErrorLogsAsync(id, pageIndex, pageSize);
            }

            return ret;
        }
    }
}
