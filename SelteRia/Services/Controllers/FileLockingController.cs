/*
 * Reads, takes, refreshes, transfers and releases locks on items through FileLockData. The same
 * five actions repeat for each item kind (DOF, SO, ST, TDF, TT, WP), plus a generic form keyed by
 * a Log.DataType. The actions differ only in which FileLockData method they call. Taking,
 * transferring, refreshing and releasing pass AuthenticationId; listing passes the school id and
 * no token.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Logging;
using SelteRia.Model;

namespace SelteRia.Services
{
    /// <summary>
    /// The file locks: a lock belongs to the caller's session (its authentication token, as sign-in keeps it on the
    /// school's session row).
    /// </summary>
    public class FileLockingController : ServiceController
    {
        /// <summary>
        /// AdminUnlock passes only the item and requestor ids, with no session token, unlike
        /// RefreshLock and the per-kind Unlock actions.
        /// </summary>
        public Task AdminUnlock([FromBody] JObject body) => FileLockData.DeleteFileLockAdmin(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Get looks a lock up by "itemId" alone, List gets all locks for the session's school, and
        /// UserList below passes only the requestor id, with neither school nor token.
        /// </summary>
        public Task<FileLock> Get([FromBody] JObject body) => FileLockData.GetFileLock(body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<FileLock>> List() => FileLockData.GetFileLockList(SchoolId, RequestorId);

        public Task<IEnumerable<FileLock>> UserList() => FileLockData.GetUserLockList(RequestorId);

        /// <summary>
        /// RefreshLock passes the token and item but no school id, in the same shape as the Unlock
        /// actions.
        /// </summary>
        public Task RefreshLock([FromBody] JObject body) => FileLockData.RefreshLock(AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// TransferLock, like every Lock and Transfer action here, passes school, token, item and
        /// requestor in that order; the body supplies only "itemId".
        /// </summary>
        public Task<FileLock> TransferLock([FromBody] JObject body) => FileLockData.TransferFileLock(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// For each kind, List answers FileLock records and UserList answers User records, both for
        /// the session's school and the same "itemId".
        /// </summary>
        public Task<IEnumerable<FileLock>> DOFList([FromBody] JObject body) => FileLockData.GetDOFLockList(SchoolId, body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<User>> DOFUserList([FromBody] JObject body) => FileLockData.GetDOFLockUserList(SchoolId, body.Arg<int>("itemId"), RequestorId);

        public Task<FileLock> LockDOF([FromBody] JObject body) => FileLockData.LockDOF(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task<FileLock> TransferDOF([FromBody] JObject body) => FileLockData.TransferLockForDOF(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// The Unlock actions pass no school id: besides the requestor, FileLockData receives only
        /// the token and the item id.
        /// </summary>
        public Task UnlockDOF([FromBody] JObject body) => FileLockData.UnlockDOF(AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<FileLock>> SOList([FromBody] JObject body) => FileLockData.GetSOLockList(SchoolId, body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<User>> SOUserList([FromBody] JObject body) => FileLockData.GetSOLockUserList(SchoolId, body.Arg<int>("itemId"), RequestorId);

        public Task<FileLock> LockSO([FromBody] JObject body) => FileLockData.LockSO(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task<FileLock> TransferSO([FromBody] JObject body) => FileLockData.TransferLockForSO(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task UnlockSO([FromBody] JObject body) => FileLockData.UnlockSO(AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<FileLock>> STList([FromBody] JObject body) => FileLockData.GetSTLockList(SchoolId, body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<User>> STUserList([FromBody] JObject body) => FileLockData.GetSTLockUserList(SchoolId, body.Arg<int>("itemId"), RequestorId);

        public Task<FileLock> LockST([FromBody] JObject body) => FileLockData.LockST(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task<FileLock> TransferST([FromBody] JObject body) => FileLockData.TransferLockForST(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task UnlockST([FromBody] JObject body) => FileLockData.UnlockST(AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<FileLock>> TDFList([FromBody] JObject body) => FileLockData.GetTDFLockList(SchoolId, body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<User>> TDFUserList([FromBody] JObject body) => FileLockData.GetTDFLockUserList(SchoolId, body.Arg<int>("itemId"), RequestorId);

        public Task<FileLock> LockTDF([FromBody] JObject body) => FileLockData.LockTDF(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task<FileLock> TransferTDF([FromBody] JObject body) => FileLockData.TransferLockForTDF(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task UnlockTDF([FromBody] JObject body) => FileLockData.UnlockTDF(AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<FileLock>> TTList([FromBody] JObject body) => FileLockData.GetTTLockList(SchoolId, body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<User>> TTUserList([FromBody] JObject body) => FileLockData.GetTTLockUserList(SchoolId, body.Arg<int>("itemId"), RequestorId);

        public Task<FileLock> LockTT([FromBody] JObject body) => FileLockData.LockTT(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task<FileLock> TransferTT([FromBody] JObject body) => FileLockData.TransferLockForTT(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task UnlockTT([FromBody] JObject body) => FileLockData.UnlockTT(AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<FileLock>> WPList([FromBody] JObject body) => FileLockData.GetWPLockList(SchoolId, body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<User>> WPUserList([FromBody] JObject body) => FileLockData.GetWPLockUserList(SchoolId, body.Arg<int>("itemId"), RequestorId);

        public Task<FileLock> LockWP([FromBody] JObject body) => FileLockData.LockWP(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task<FileLock> TransferWP([FromBody] JObject body) => FileLockData.TransferLockForWP(SchoolId, AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        public Task UnlockWP([FromBody] JObject body) => FileLockData.UnlockWP(AuthenticationId, body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// The generic actions read "type" as a Log.DataType and "itemId" as a long, where the
        /// per-kind actions read an int. An id such as 3000000000 fits the long here but not the
        /// int read by the per-kind actions.
        /// </summary>
        public Task<IEnumerable<FileLock>> GenericList([FromBody] JObject body) => FileLockData.GetGenericLockList(SchoolId, body.Arg<Log.DataType>("type"), body.Arg<long>("itemId"), RequestorId);

        public Task<IEnumerable<User>> GenericUserList([FromBody] JObject body) => FileLockData.GetGenericLockUserList(SchoolId, body.Arg<Log.DataType>("type"), body.Arg<long>("itemId"), RequestorId);

        /// <summary>
        /// LockGeneric passes the type between the token and the item. The same order holds for
        /// TransferGeneric and, without the school, for UnlockGeneric.
        /// </summary>
        public Task<FileLock> LockGeneric([FromBody] JObject body) => FileLockData.LockGeneric(SchoolId, AuthenticationId, body.Arg<Log.DataType>("type"), body.Arg<long>("itemId"), RequestorId);

        public Task<FileLock> TransferGeneric([FromBody] JObject body) => FileLockData.TransferLockForGeneric(SchoolId, AuthenticationId, body.Arg<Log.DataType>("type"), body.Arg<long>("itemId"), RequestorId);

        public Task UnlockGeneric([FromBody] JObject body) => FileLockData.UnlockGeneric(AuthenticationId, body.Arg<Log.DataType>("type"), body.Arg<long>("itemId"), RequestorId);
    }
}
