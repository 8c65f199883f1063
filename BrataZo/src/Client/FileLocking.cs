/*
 * Static async pass-through methods that forward file-lock queries and lock, transfer, refresh and
 * unlock requests to the FileLockingClient service proxy. Each method builds its own
 * ServicesClient<FileLockingClient>, makes exactly one FileLocking_*Async call with its arguments
 * unchanged, and returns whatever that call yields. The class has no fields and imposes no call
 * order of its own. The per-kind families (SO, TDF, DOF, ST, TT, WP) take an int item id, while
 * each Generic variant takes a DataType plus a long id. Nothing is caught, so any exception from
 * the service call reaches the caller untouched.
 */
using BrataZo.Services;

namespace BrataZo.Client
{
    public class FileLocking
    {
        /// <summary>
        /// Takes no argument, so unlike the per-kind lists below it applies no item filter and
        /// returns whatever collection the service sends.
        /// </summary>
        public static async Task<ICollection<FileLock>> List()
        {
            // The using declaration disposes the client when the method ends, which in an async
            // method is after the awaited call has completed, so disposal never cuts off an
            // in-flight request.
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_ListAsync();
        }

        /// <summary>
        /// The per-kind list methods from here through WPList differ only in the service operation
        /// they call. Each passes itemId with no range or existence check, so a zero or negative id
        /// goes straight to the service.
        /// </summary>
        public static async Task<ICollection<FileLock>> SOList(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_SOListAsync(itemId);
        }

        public static async Task<ICollection<FileLock>> TDFList(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_TDFListAsync(itemId);
        }

        public static async Task<ICollection<FileLock>> DOFList(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_DOFListAsync(itemId);
        }

        public static async Task<ICollection<FileLock>> STList(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_STListAsync(itemId);
        }

        public static async Task<ICollection<FileLock>> TTList(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_TTListAsync(itemId);
        }

        public static async Task<ICollection<FileLock>> WPList(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_WPListAsync(itemId);
        }

        /// <summary>
        /// Folds the per-kind lists into one operation selected by DataType. The id is a long here,
        /// so an int id from the per-kind methods converts implicitly when a caller switches to
        /// this form.
        /// </summary>
        public static async Task<ICollection<FileLock>> GenericList(DataType type, long itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_GenericListAsync(type, itemId);
        }

        /// <summary>
        /// User lists are declared as IEnumerable&lt;User&gt; rather than the ICollection used for
        /// FileLock lists, so callers are promised only enumeration, not a Count.
        /// </summary>
        public static async Task<IEnumerable<User>> SOUserList(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_SOUserListAsync(itemId);
        }

        public static async Task<IEnumerable<User>> TDFUserList(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_TDFUserListAsync(itemId);
        }

        public static async Task<IEnumerable<User>> DOFUserList(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_DOFUserListAsync(itemId);
        }

        public static async Task<IEnumerable<User>> STUserList(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_STUserListAsync(itemId);
        }

        public static async Task<IEnumerable<User>> TTUserList(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_TTUserListAsync(itemId);
        }

        public static async Task<IEnumerable<User>> WPUserList(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_WPUserListAsync(itemId);
        }

        /// <summary>
        /// Generic counterpart of the per-kind user lists: DataType chooses the kind and the id is
        /// widened to long.
        /// </summary>
        public static async Task<IEnumerable<User>> GenericUserList(DataType type, long itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_GenericUserListAsync(type, itemId);
        }

        /// <summary>
        /// Despite the name, this returns FileLock entries rather than User objects, and it takes
        /// no item id.
        /// </summary>
        public static async Task<ICollection<FileLock>> UserList()
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_UserListAsync();
        }

        /// <summary>
        /// Takes only an int id with no kind or DataType, unlike the per-kind and Generic families.
        /// </summary>
        public static async Task<FileLock> Get(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_GetAsync(itemId);
        }

        /// <summary>
        /// Like Get, this takes a bare id with no kind, alongside the per-kind Transfer methods
        /// further down.
        /// </summary>
        public static async Task<FileLock> TransferLock(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_TransferLockAsync(itemId);
        }

        /// <summary>
        /// Each Lock method returns the FileLock that the service sends back, so a caller can read
        /// the resulting lock without making a separate Get call.
        /// </summary>
        public static async Task<FileLock> LockSO(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_LockSOAsync(itemId);
        }

        public static async Task<FileLock> LockTDF(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_LockTDFAsync(itemId);
        }

        public static async Task<FileLock> LockDOF(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_LockDOFAsync(itemId);
        }

        public static async Task<FileLock> LockST(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_LockSTAsync(itemId);
        }

        public static async Task<FileLock> LockTT(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_LockTTAsync(itemId);
        }

        public static async Task<FileLock> LockWP(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_LockWPAsync(itemId);
        }

        /// <summary>
        /// Generic lock: DataType picks the kind, so one call site can lock any kind by passing the
        /// type and a long id.
        /// </summary>
        public static async Task<FileLock> LockGeneric(DataType type, long itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_LockGenericAsync(type, itemId);
        }


        /// <summary>
        /// The Transfer family mirrors the Lock family one-for-one. Each method returns the
        /// FileLock from the service and passes itemId through unchanged.
        /// </summary>
        public static async Task<FileLock> TransferSO(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_TransferSOAsync(itemId);
        }

        public static async Task<FileLock> TransferTDF(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_TransferTDFAsync(itemId);
        }

        public static async Task<FileLock> TransferDOF(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_TransferDOFAsync(itemId);
        }

        public static async Task<FileLock> TransferST(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_TransferSTAsync(itemId);
        }

        public static async Task<FileLock> TransferTT(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_TransferTTAsync(itemId);
        }

        public static async Task<FileLock> TransferWP(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_TransferWPAsync(itemId);
        }

        /// <summary>
        /// Generic transfer, with the same DataType plus long id shape as LockGeneric and
        /// UnlockGeneric.
        /// </summary>
        public static async Task<FileLock> TransferGeneric(DataType type, long itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            return await client.GetClient().FileLocking_TransferGenericAsync(type, itemId);
        }


        /// <summary>
        /// Unlock methods return a bare Task. Completing the await is the only success signal, and
        /// a failed unlock shows up only as an exception thrown from the await.
        /// </summary>
        public static async Task UnlockSO(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            await client.GetClient().FileLocking_UnlockSOAsync( itemId);
        }

        public static async Task UnlockTDF(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            await client.GetClient().FileLocking_UnlockTDFAsync( itemId);
        }

        public static async Task UnlockDOF(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            await client.GetClient().FileLocking_UnlockDOFAsync( itemId);
        }

        public static async Task UnlockST(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            await client.GetClient().FileLocking_UnlockSTAsync( itemId);
        }

        public static async Task UnlockTT(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            await client.GetClient().FileLocking_UnlockTTAsync( itemId);
        }

        public static async Task UnlockWP(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            await client.GetClient().FileLocking_UnlockWPAsync( itemId);
        }

        /// <summary>
        /// Generic unlock: the same DataType plus long id pairing as the other Generic methods,
        /// with no result returned.
        /// </summary>
        public static async Task UnlockGeneric(DataType type, long itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            await client.GetClient().FileLocking_UnlockGenericAsync( type, itemId);
        }

        /// <summary>
        /// Refreshes by id alone, with no kind parameter, and returns no lock object, so a caller
        /// gets no updated lock state back.
        /// </summary>
        public static async Task RefreshLock(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            await client.GetClient().FileLocking_RefreshLockAsync(itemId);
        }

        /// <summary>
        /// A separate operation from the per-kind Unlock methods. It takes only an id and forwards
        /// it to its own service call.
        /// </summary>
        public static async Task AdminUnlock(int itemId)
        {
            using var client = new ServicesClient<FileLockingClient>();
            await client.GetClient().FileLocking_AdminUnlockAsync( itemId);
        }
    }
}
