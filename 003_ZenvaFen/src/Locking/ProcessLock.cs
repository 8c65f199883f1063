using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZenvaFen.Locking
{
    /// <summary>
    /// Each instance owns a separate one-slot SemaphoreSlim.
    /// </summary>
    public class ProcessLock : IDisposable
    {
        private readonly TimeSpan _timeToWait;        

        private bool _owned = false;
        private readonly SemaphoreSlim _globalSemaphoreLock = new SemaphoreSlim(1, 1);

        internal ProcessLock(TimeSpan timeToWait)
        {
            _timeToWait = timeToWait;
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
            // Release the lock and its semaphore.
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
                _globalSemaphoreLock.Release();
            }

            _globalSemaphoreLock.Dispose();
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
