// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// The operations come in matching sets for each item kind (DOF, SO, ST, TDF, TT, WP): list
    /// locks, list users, lock, transfer and unlock, each keyed by an int itemId. The Generic
    /// variants are keyed by a DataType plus a long itemId instead.
    /// </summary>
    public class FileLockingClient : ServiceClientBase
    {
        public FileLockingClient() : base("FileLocking") { }

        /// <summary>
        /// AdminUnlock takes only an itemId, with no kind or DataType, and returns no result.
        /// </summary>
        public Task FileLocking_AdminUnlockAsync(int itemId) => Call(new { itemId });
        /// <summary>
        /// Each List and UserList pair sends the same itemId but returns a different type: the List
        /// method returns FileLock records and the UserList method returns User records.
        /// </summary>
        public Task<ICollection<FileLock>> FileLocking_DOFListAsync(int itemId) => Call<ICollection<FileLock>>(new { itemId });
        public Task<ICollection<User>> FileLocking_DOFUserListAsync(int itemId) => Call<ICollection<User>>(new { itemId });
        /// <summary>
        /// The Generic methods send both type and itemId. Here itemId is a long, so an id beyond
        /// int range can be sent only through these methods.
        /// </summary>
        public Task<ICollection<FileLock>> FileLocking_GenericListAsync(DataType type, long itemId) => Call<ICollection<FileLock>>(new { type, itemId });
        public Task<ICollection<User>> FileLocking_GenericUserListAsync(DataType type, long itemId) => Call<ICollection<User>>(new { type, itemId });
        /// <summary>
        /// Get, RefreshLock and TransferLock take an int itemId with no kind, unlike the per-kind
        /// methods.
        /// </summary>
        public Task<FileLock> FileLocking_GetAsync(int itemId) => Call<FileLock>(new { itemId });
        public Task<ICollection<FileLock>> FileLocking_ListAsync() => Call<ICollection<FileLock>>(null);
        /// <summary>
        /// Each Lock method returns the FileLock that Call yields. This class stores no record of
        /// held locks, so the caller must keep the itemId to unlock, refresh or transfer it later.
        /// </summary>
        public Task<FileLock> FileLocking_LockDOFAsync(int itemId) => Call<FileLock>(new { itemId });
        public Task<FileLock> FileLocking_LockGenericAsync(DataType type, long itemId) => Call<FileLock>(new { type, itemId });
        public Task<FileLock> FileLocking_LockSOAsync(int itemId) => Call<FileLock>(new { itemId });
        public Task<FileLock> FileLocking_LockSTAsync(int itemId) => Call<FileLock>(new { itemId });
        public Task<FileLock> FileLocking_LockTDFAsync(int itemId) => Call<FileLock>(new { itemId });
        public Task<FileLock> FileLocking_LockTTAsync(int itemId) => Call<FileLock>(new { itemId });
        public Task<FileLock> FileLocking_LockWPAsync(int itemId) => Call<FileLock>(new { itemId });
        /// <summary>
        /// RefreshLock returns no result. Nothing in this class calls it on a schedule, so any
        /// renewal must be run by the caller.
        /// </summary>
        public Task FileLocking_RefreshLockAsync(int itemId) => Call(new { itemId });
        public Task<ICollection<FileLock>> FileLocking_SOListAsync(int itemId) => Call<ICollection<FileLock>>(new { itemId });
        public Task<ICollection<User>> FileLocking_SOUserListAsync(int itemId) => Call<ICollection<User>>(new { itemId });
        public Task<ICollection<FileLock>> FileLocking_STListAsync(int itemId) => Call<ICollection<FileLock>>(new { itemId });
        public Task<ICollection<User>> FileLocking_STUserListAsync(int itemId) => Call<ICollection<User>>(new { itemId });
        public Task<ICollection<FileLock>> FileLocking_TDFListAsync(int itemId) => Call<ICollection<FileLock>>(new { itemId });
        public Task<ICollection<User>> FileLocking_TDFUserListAsync(int itemId) => Call<ICollection<User>>(new { itemId });
        public Task<ICollection<FileLock>> FileLocking_TTListAsync(int itemId) => Call<ICollection<FileLock>>(new { itemId });
        public Task<ICollection<User>> FileLocking_TTUserListAsync(int itemId) => Call<ICollection<User>>(new { itemId });
        /// <summary>
        /// Each Transfer method takes the same argument object as the matching Lock method and
        /// likewise returns a FileLock.
        /// </summary>
        public Task<FileLock> FileLocking_TransferDOFAsync(int itemId) => Call<FileLock>(new { itemId });
        public Task<FileLock> FileLocking_TransferGenericAsync(DataType type, long itemId) => Call<FileLock>(new { type, itemId });
        public Task<FileLock> FileLocking_TransferLockAsync(int itemId) => Call<FileLock>(new { itemId });
        public Task<FileLock> FileLocking_TransferSOAsync(int itemId) => Call<FileLock>(new { itemId });
        public Task<FileLock> FileLocking_TransferSTAsync(int itemId) => Call<FileLock>(new { itemId });
        public Task<FileLock> FileLocking_TransferTDFAsync(int itemId) => Call<FileLock>(new { itemId });
        public Task<FileLock> FileLocking_TransferTTAsync(int itemId) => Call<FileLock>(new { itemId });
        public Task<FileLock> FileLocking_TransferWPAsync(int itemId) => Call<FileLock>(new { itemId });
        /// <summary>
        /// The Unlock methods return no result, so success shows only as the task finishing without
        /// an exception.
        /// </summary>
        public Task FileLocking_UnlockDOFAsync(int itemId) => Call(new { itemId });
        public Task FileLocking_UnlockGenericAsync(DataType type, long itemId) => Call(new { type, itemId });
        public Task FileLocking_UnlockSOAsync(int itemId) => Call(new { itemId });
        public Task FileLocking_UnlockSTAsync(int itemId) => Call(new { itemId });
        public Task FileLocking_UnlockTDFAsync(int itemId) => Call(new { itemId });
        public Task FileLocking_UnlockTTAsync(int itemId) => Call(new { itemId });
        public Task FileLocking_UnlockWPAsync(int itemId) => Call(new { itemId });
        /// <summary>
        /// UserList and List both pass null and return the same FileLock collection type; they
        /// differ only in operation name.
        /// </summary>
        public Task<ICollection<FileLock>> FileLocking_UserListAsync() => Call<ICollection<FileLock>>(null);
        public Task<ICollection<FileLock>> FileLocking_WPListAsync(int itemId) => Call<ICollection<FileLock>>(new { itemId });
        public Task<ICollection<User>> FileLocking_WPUserListAsync(int itemId) => Call<ICollection<User>>(new { itemId });
    }
}
