/*
 * Wraps the maintenance-message service operations as static async calls: count, list, create a
 * blank message, fetch by id, add and update in batches, recycle, restore, and delete, either one
 * id at a time or by id array. Each method opens its own ServicesClient for
 * MaintenanceMessagesClient, awaits exactly one operation through GetClient(), and disposes the
 * wrapper when the using block ends. No connection or state is kept between calls, so the methods
 * can be called in any order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    /// <summary>
    /// This class shares its name with SelteRia.DBData.Primary.Model.MaintenanceMessage, so the service
    /// type is always written in full to avoid resolving to this class.
    /// </summary>
    public class MaintenanceMessage
    {
        /// <summary>
        /// Returns the count the service reports. The local 0 is only a starting value, because a
        /// failing call throws out of the using block instead of returning it.
        /// </summary>
        public static async Task<int> Count()
        {
            var count = 0;
            // The await sits inside the using block, so the wrapper is disposed only after the
            // service call has finished.
            using (var client = new ServicesClient<MaintenanceMessagesClient>())
            {
                count = await client.GetClient().MaintenanceMessages_CountAsync();
            }
            return count;
        }
        /// <summary>
        /// Returns the service's sequence as received, with no filtering or ordering applied here.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.DBData.Primary.Model.MaintenanceMessage>> List()
        {
            var messages = default(IEnumerable<SelteRia.DBData.Primary.Model.MaintenanceMessage>);
            using (var client = new ServicesClient<MaintenanceMessagesClient>())
            {
                messages = await client.GetClient().MaintenanceMessages_ListAsync();
            }
            return messages;
        }
        /// <summary>
        /// The new message object comes from the service rather than from a local constructor, so
        /// its initial values are whatever the service supplies.
        /// </summary>
        public static async Task<SelteRia.DBData.Primary.Model.MaintenanceMessage> New()
        {
            var message = default(SelteRia.DBData.Primary.Model.MaintenanceMessage);
            using (var client = new ServicesClient<MaintenanceMessagesClient>())
            {
                message = await client.GetClient().MaintenanceMessages_NewAsync();
            }
            return message;
        }
        /// <summary>
        /// The instance built before the call is replaced by the service result, so the caller gets
        /// exactly what MaintenanceMessages_GetAsync returns for the id.
        /// </summary>
        public static async Task<SelteRia.DBData.Primary.Model.MaintenanceMessage> Get(int maintenanceMessageId)
        {
            var message = new SelteRia.DBData.Primary.Model.MaintenanceMessage();
            using (var client = new ServicesClient<MaintenanceMessagesClient>())
            {
                message = await client.GetClient().MaintenanceMessages_GetAsync(maintenanceMessageId);
            }
            return message;
        }
        /// <summary>
        /// Sends the whole array in a single service call rather than one call per message, and
        /// returns the sequence the service gives back.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.DBData.Primary.Model.MaintenanceMessage>> Add(SelteRia.DBData.Primary.Model.MaintenanceMessage[] messages)
        {
            var added = default(IEnumerable<SelteRia.DBData.Primary.Model.MaintenanceMessage>);
            using (var client = new ServicesClient<MaintenanceMessagesClient>())
            {
                added = await client.GetClient().MaintenanceMessages_AddAsync(messages);
            }
            return added;
        }
        /// <summary>
        /// Has the same batch shape as Add but goes through MaintenanceMessages_UpdateAsync.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.DBData.Primary.Model.MaintenanceMessage>> Update(SelteRia.DBData.Primary.Model.MaintenanceMessage[] messages)
        {
            var added = default(IEnumerable<SelteRia.DBData.Primary.Model.MaintenanceMessage>);
            using (var client = new ServicesClient<MaintenanceMessagesClient>())
            {
                added = await client.GetClient().MaintenanceMessages_UpdateAsync(messages);
            }
            return added;
        }
        /// <summary>
        /// Recycle, Restore and Delete each act on a single id. RestoreAll and DeleteAll pass a
        /// whole id array in one call.
        /// </summary>
        public static async Task Recycle(int maintenanceMessageId)
        {
            using (var client = new ServicesClient<MaintenanceMessagesClient>())
            {
                await client.GetClient().MaintenanceMessages_RecycleAsync(maintenanceMessageId);
            }
        }
        public static async Task Restore(int maintenanceMessageId)
        {
            using (var client = new ServicesClient<MaintenanceMessagesClient>())
            {
                await client.GetClient().MaintenanceMessages_RestoreAsync(maintenanceMessageId);
            }
        }
        /// <summary>
        /// The array is forwarded unchanged, so an empty array still results in a service call,
        /// because nothing here skips it.
        /// </summary>
        public static async Task RestoreAll(int[] maintenanceMessageIds)
        {
            using (var client = new ServicesClient<MaintenanceMessagesClient>())
            {
                await client.GetClient().MaintenanceMessages_RestoreAllAsync(maintenanceMessageIds);
            }
        }
        public static async Task Delete(int maintenanceMessageId)
        {
            using (var client = new ServicesClient<MaintenanceMessagesClient>())
            {
                await client.GetClient().MaintenanceMessages_DeleteAsync(maintenanceMessageId);
            }
        }
        /// <summary>
        /// As with RestoreAll, the id array reaches the service as given, including when it is
        /// empty or repeats an id.
        /// </summary>
        public static async Task DeleteAll(int[] maintenanceMessageIds)
        {
            using (var client = new ServicesClient<MaintenanceMessagesClient>())
            {
                await client.GetClient().MaintenanceMessages_DeleteAllAsync(maintenanceMessageIds);
            }
        }
    }
}
