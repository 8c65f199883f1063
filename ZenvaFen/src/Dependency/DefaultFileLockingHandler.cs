/*
 * Locking yields a completed task carrying null, unlocking does nothing, and OtherUsers always
 * reports an empty set of users.
 */
using System.Collections.Generic;

namespace ZenvaFen.Dependency
{
    public class DefaultFileLockingHandler : IFileLockingHandler
    {
        public Task<long?> LockFile(long schoolId, long? fileId) => Task.FromResult<long?>(default);

        public Task UnlockFile(long schoolId, long? fileId) => Task.CompletedTask;

        public Task<IEnumerable<IDigestUser>> OtherUsers(long schoolId, long? fileId) => Task.FromResult<IEnumerable<IDigestUser>>(Array.Empty<IDigestUser>());
    }
}
