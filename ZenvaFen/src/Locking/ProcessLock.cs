using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZenvaFen.Locking
{
    /// <summary>
    /// Instances made with the same identifier share one one-slot SemaphoreSlim, named by the MD5
    /// of the identifier, so a second taker waits until the first disposes its lock.
    /// </summary>
    public class ProcessLock : IDisposable
    {
        private readonly TimeSpan _timeToWait;        

        private bool _owned = false;
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, SemaphoreSlim> _namedLocks = new();
        private readonly SemaphoreSlim _globalSemaphoreLock;

        internal ProcessLock(TimeSpan timeToWait, string identifier = null)
        {
            _timeToWait = timeToWait;
            _globalSemaphoreLock = _namedLocks.GetOrAdd(GetMd5Guid(identifier ?? string.Empty), _ => new SemaphoreSlim(1, 1));
        }

        internal async Task WaitAsync()
        {
            try
            {
                // False when the timeout elapses, so Dispose will not release a slot it never
                // took.
                _owned = await _globalSemaphoreLock.WaitAsync(_timeToWait);

            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                throw;
            }
        }

        public void Dispose()
        {
            // Release the lock; the named semaphore stays for the next taker.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releasing a full one-slot semaphore throws SemaphoreFullException, hence the _owned
        /// check.
        /// </summary>
        protected virtual void Dispose(bool value)
        {
            if (_owned)
            {
                _owned = false;
                _globalSemaphoreLock.Release();
            }
        }

        private static string GetMd5Guid(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                // The 16-byte MD5 hash fills a Guid exactly. Guid byte order means the text is not
                // the plain hex of the hash.
                Guid hashGuid = new Guid(hashBytes);
                return hashGuid.ToString().ToUpper();
            }
        }
    }
}
