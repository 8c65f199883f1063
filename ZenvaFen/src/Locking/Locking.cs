/*
 * Returns a disposable lock after awaiting a ProcessLock keyed by the optional identifier, waiting
 * two minutes unless a timeout is given. If the wait times out, the lock is still returned but
 * holds nothing, so disposing it releases nothing.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ZenvaFen.Locking
{
    public class Locking
    {

        private const int DefaultTimoutInMinutes = 2;

        public static async Task<IDisposable> CreateCrossProcessLock(string identifier=null)
        {            
            ProcessLock processLock = new ProcessLock(TimeSpan.FromMinutes(DefaultTimoutInMinutes), identifier);
            await processLock.WaitAsync();
            return processLock;            
        }

        public static async Task<IDisposable> CreateCrossProcessLock(TimeSpan timeout, string identifier=null)
        {
            ProcessLock processLock = new ProcessLock(timeout, identifier);
            await processLock.WaitAsync();
            return processLock;
        }

    }
}
