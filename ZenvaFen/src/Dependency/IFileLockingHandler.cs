/*
 * Contract for locking files per school: it lists the other users on a file, takes a lock that
 * returns a nullable id, and releases the lock.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenvaFen.Dependency
{
    public interface IFileLockingHandler
    {
        Task<IEnumerable<IDigestUser>> OtherUsers(long schoolId, long? fileId);

        Task<long?> LockFile(long schoolId, long? fileId);

        Task UnlockFile(long schoolId, long? fileId);
    }
}
