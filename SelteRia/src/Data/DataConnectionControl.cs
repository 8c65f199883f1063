using System;
using System.Threading;

namespace SelteRia.Data
{

    /// <summary>
    /// IDisposable wrapper for handling thread locking when working with intensive processes such as event master.
    /// </summary>
    public sealed class DataConnectionControl : IDisposable
    {
        private readonly string _connName;
        private readonly bool _lockTaken;
        private static readonly SemaphoreSlim _intensiveLock = new SemaphoreSlim(1, 1);

        public static void SetConnection(string connectionName)
        {
        }

        /// <summary>
        /// waitTimeout is in minutes, so the default of 5 means a five-minute wait. The boolean
        /// result of Wait is kept so Dispose releases only a lock that was taken; construction
        /// finishes after the timeout whether or not the lock was taken.
        /// </summary>
        public DataConnectionControl(string connectionName, int waitTimeout = 5)
        {
            
            _connName = connectionName;
            // A null name skips locking entirely, and Dispose then skips release to match.
            if (_connName != null)
            {
                _lockTaken = _intensiveLock.Wait(TimeSpan.FromMinutes(waitTimeout));

                SetConnection(_connName);
            }
        }

        public void Dispose()
        {
            if (_lockTaken)
            {
                try
                {
                    _intensiveLock.Release();
                }
                catch (SemaphoreFullException)
                {
                }
            }
        }
    }
}
