/*
 * Keeps one in-memory data container per record type between callers and an IFileAdapter. Reads
 * pull a type's records from the adapter into that cache on first use, and writes replace or
 * append to the cached container. Flush hands one type's container back to the adapter and drops
 * it from the cache. FlushAll, which Dispose calls, does this for every cached type, so data that
 * was only read is written back as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;

namespace SelteRia.FileIO.ReaderWriters
{
    public abstract class DataFileReaderWriter : IDisposable
    {
        private readonly IFileAdapter _fileAdapter;
        /// <summary>
        /// One container per record type, holding both records loaded from the source and records
        /// queued for writing; Flush removes an entry.
        /// </summary>
        private readonly Dictionary<Type, IDataContainer> _dataCache;
        /// <summary>
        /// Cursor per type for ReadNext; an entry is created on the first ReadNext for that type
        /// and is never removed here.
        /// </summary>
        private readonly Dictionary<Type, IEnumerator> _enumerators;
        protected ILogger _logger;

        public DataFileReaderWriter(ILogger logger) : this(fileAdapter: null, logger)
        {}

        public DataFileReaderWriter(IFileAdapter fileAdapter, ILogger logger)
        {
            _fileAdapter = fileAdapter;
            _logger = logger;
            _dataCache = new Dictionary<Type, IDataContainer>();
            _enumerators = new Dictionary<Type, IEnumerator>();
        }

        public virtual void CacheData()
        {
            try
            {
                // GetMethods returns the public methods of the runtime type, so each matching Read
                // method a subclass declares is invoked with no arguments to fill the cache.
                MethodInfo[] methods = GetType().GetMethods();
                foreach (var method in methods)
                {
                    // Skip the ReadData and ReadNext methods
                    if (method.Name.StartsWith("Read") && !method.Name.Equals("ReadData") && !method.Name.Equals("ReadNext"))
                    {
                        method.Invoke(this, new object[] { });
                    }
                }
            }
            catch (Exception ex)
            {
                // Invoke wraps an exception thrown by the called method in a
                // TargetInvocationException, so the inner exception is rethrown instead.
                throw ex.InnerException;
            }
        }

        #region read methods
        public virtual DataContainer<T> ReadData<T>()
        {
            return LoadType<T>();
        }

        /// <summary>
        /// The first call for a type moves to the first record before returning Current, and
        /// reading past the end does not signal the finish here.
        /// </summary>
        public virtual T ReadNext<T>()
        {
            Type t = typeof(T);
            if (!_enumerators.ContainsKey(t))
            {
                var data = LoadType<T>();
                _enumerators.Add(t, data.GetEnumerator());
                _enumerators[t].MoveNext();
            }
            else
            {
                _enumerators[t].MoveNext();
            }
            return (T)_enumerators[t].Current;
        }
        #endregion

        #region write methods
        /// <summary>
        /// Replaces rather than appends: if the cache holds 3 records and WriteData passes 2, the
        /// result is 2, whereas WriteNext with 2 would leave 5.
        /// </summary>
        public virtual void WriteData<T>(IEnumerable<T> data)
        {
            Type t = typeof(T);

            // Remove the data source if it already exists
            if (_dataCache.ContainsKey(t))
            {
                _dataCache.Remove(t);
            }

            foreach (T item in data)
            {
                WriteType<T>(item);
            }
        }

        public virtual void WriteNext<T>(T data)
        {
            WriteType<T>(data);
        }

        private void WriteType<T>(T data)
        {
            Type t = typeof(T);

            if (!_dataCache.ContainsKey(t))
            {
                _dataCache.Add(t, new DataContainer<T>());
            }
            
            ((DataContainer<T>)_dataCache[t]).Add(data);
        }

        /// <summary>
        /// With a cached container, the adapter writes it and the entry is dropped; with none, the
        /// adapter's ClearDataSource is called for T instead.
        /// </summary>
        public void Flush<T>(bool updateSource = false)
        {
            try
            {
                Type t = typeof(T);

                if (_dataCache.ContainsKey(t))
                {
                    _fileAdapter.WriteSourceData<T>((DataContainer<T>)_dataCache[t]);
                    _dataCache.Remove(t);
                }
                else
                {
                    _fileAdapter.ClearDataSource<T>();
                }

                if (updateSource)
                {
                    _fileAdapter.UpdateSource();
                }
            }
            catch (Exception ex)
            {
                //Log the stack trace of the exception
                var exLog = ex.Message + "\n" + ex.StackTrace;
                _logger.LogError(exLog);
                // throw; keeps the original stack trace after logging.
                throw;
            }
            
        }

        public void FlushAll()
        {
            MethodInfo flushMethod = typeof(DataFileReaderWriter).GetMethod("Flush");
            // Each Flush removes the key it writes, so taking First until the cache is empty
            // drains it without changing the dictionary while enumerating it.
            while (_dataCache.Keys.Any())
            {
                flushMethod.MakeGenericMethod(_dataCache.Keys.First()).Invoke(this, new object[] { false });
            }

            // UpdateSource runs once, after every type is flushed, even if the cache was already
            // empty.
            _fileAdapter.UpdateSource();
        }
        #endregion

        protected virtual void PrepareCopy()
        {
            return;
        }

        public void CopyTo(DataFileReaderWriter targetReaderWriter)
        {
            // CacheData fills the cache so the loop sees every type, and PrepareCopy lets a
            // subclass adjust it first; each type then goes to the target's WriteData, which
            // replaces the target's cached data without flushing it.
            CacheData();
            PrepareCopy();

            MethodInfo readDataMethod = typeof(DataFileReaderWriter).GetMethod("ReadData");
            MethodInfo writeDataMethod = typeof(DataFileReaderWriter).GetMethod("WriteData");

            foreach (var key in _dataCache.Keys)
            {
                var data = readDataMethod.MakeGenericMethod(key).Invoke(this, new object[] { }) as IDataContainer;

                writeDataMethod
                .MakeGenericMethod(key)
                .Invoke(targetReaderWriter, new object[] { data });
            }
        }

        #region private methods
        
        private DataContainer<T> LoadType<T>()
        {
            Type t = typeof(T);

            // Pull the data from the source if it isn't already in the cache
            if (!_dataCache.ContainsKey(t))
            {
                _dataCache.Add(t, _fileAdapter.ReadSourceData<T>());
            }
            
            return (DataContainer<T>)_dataCache[t];
        }
        #endregion

        public void Dispose()
        {
            // Reading also caches, so disposing writes back read data along with written data.
            FlushAll();
        }
    }
}
