// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Messages go through New, Add, Update, Recycle and Restore. Delete, Recycle and Restore each
    /// take one id, while DeleteAll and RestoreAll take a sequence of ids.
    /// </summary>
    public class MaintenanceMessagesClient : ServiceClientBase
    {
        public MaintenanceMessagesClient() : base("MaintenanceMessages") { }

        public Task<ICollection<MaintenanceMessage>> MaintenanceMessages_AddAsync(IEnumerable<MaintenanceMessage> messages) => Call<ICollection<MaintenanceMessage>>(new { messages });
        /// <summary>
        /// Count and List are separate calls that both pass null, so a count can differ from a list
        /// fetched at another moment.
        /// </summary>
        public Task<int> MaintenanceMessages_CountAsync() => Call<int>(null);
        /// <summary>
        /// DeleteAll and RestoreAll send their ids under the property name maintenanceMessageIds.
        /// This class offers no batch form of Recycle.
        /// </summary>
        public Task MaintenanceMessages_DeleteAllAsync(IEnumerable<int> maintenanceMessageIds) => Call(new { maintenanceMessageIds });
        public Task MaintenanceMessages_DeleteAsync(int maintenanceMessageId) => Call(new { maintenanceMessageId });
        public Task<MaintenanceMessage> MaintenanceMessages_GetAsync(int maintenanceMessageId) => Call<MaintenanceMessage>(new { maintenanceMessageId });
        public Task<ICollection<MaintenanceMessage>> MaintenanceMessages_ListAsync() => Call<ICollection<MaintenanceMessage>>(null);
        /// <summary>
        /// New passes null and returns a MaintenanceMessage without sending any data, unlike Add,
        /// which sends a sequence of messages.
        /// </summary>
        public Task<MaintenanceMessage> MaintenanceMessages_NewAsync() => Call<MaintenanceMessage>(null);
        public Task MaintenanceMessages_RecycleAsync(int maintenanceMessageId) => Call(new { maintenanceMessageId });
        public Task MaintenanceMessages_RestoreAllAsync(IEnumerable<int> maintenanceMessageIds) => Call(new { maintenanceMessageIds });
        public Task MaintenanceMessages_RestoreAsync(int maintenanceMessageId) => Call(new { maintenanceMessageId });
        public Task<ICollection<MaintenanceMessage>> MaintenanceMessages_UpdateAsync(IEnumerable<MaintenanceMessage> messages) => Call<ICollection<MaintenanceMessage>>(new { messages });
    }
}
