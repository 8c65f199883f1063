namespace SelteRia.FileIO.Writers
{
    /// <summary>
    /// Provides a mechanism for serializing data objects to a file container
    /// </summary>
    public abstract class DataFileWriter : IDisposable
    {
        /// <summary>
        /// Underlying file adapter used to read and write to data source
        /// </summary>
        private readonly IFileAdapter _fileAdapter;

        /// <summary>
        /// Cache of data containers that need to be serialized
        /// </summary>
        private readonly Dictionary<Type, IDataContainer> _dataCache;

        /// <summary>
        /// Instantiates a datafile writer with no concrete file adapter populated
        /// </summary>
        public DataFileWriter() : this(null) { }

        /// <summary>
        /// Instantiates a datafile writer with the given file adapter
        /// </summary>
        /// <param name="fileAdapter">Concrete file adapter implementation to write data to</param>
        public DataFileWriter(IFileAdapter fileAdapter)
        {
            _fileAdapter = fileAdapter;

            _dataCache = new Dictionary<Type, IDataContainer>();
        }

        /// <summary>
        /// Serializes an enumerable of data objects to the concrete file
        /// </summary>
        /// <typeparam name="T">type of data to serialize</typeparam>
        /// <param name="data">collection of data to serialize</param>
        public virtual void WriteData<T>(IEnumerable<T> data)
        {
            // serialize the data to the file
            foreach (T item in data)
            {
                this.WriteType(item);
            }
            // Flushing with no items clears the target, so writing an empty sequence empties that
            // record type in the file.
            this.Flush<T>();
        }

        /// <summary>
        /// Writes a single data parameter to the file
        /// </summary>
        /// <typeparam name="T">Type of data to write to the file</typeparam>
        /// <param name="data">single object to write to the file</param>
        public virtual void WriteNext<T>(T data)
        {
            // add the data to cache
            this.WriteType(data);
        }

        /// <summary>
        /// Flushes the type cache for the specified type to the concrete file
        /// </summary>
        /// <typeparam name="T">Type of cache to remove from wait cache to write porcess</typeparam>
        public void Flush<T>()
        {
            // get the underlying type
            Type type = typeof(T);

            // serialize the cache of the type (if exists)
            if (_dataCache.ContainsKey(type))
            {
                // write the type to data source
                _fileAdapter.WriteSourceData((DataContainer<T>)_dataCache[type]);

                // remove from cache
                _dataCache.Remove(type);
            }
            else
            {
                // clobber the data source
                _fileAdapter.ClearDataSource<T>();
            }
        }

        /// <summary>
        /// Flushes all the types in the data cache
        /// </summary>
        public void FlushAll()
        {
            // Flush is generic, so reflection builds a Flush<T> for each cached runtime type.
            var method = typeof(DataFileWriter).GetMethod("Flush");
            // Flush removes keys while this loop runs, which changes the dictionary during
            // enumeration.
            var types = _dataCache.Keys;

            foreach (Type type in types)
            {
                method.MakeGenericMethod(type).Invoke(this, null);
            }
        }

        /// <summary>
        /// Writes a single datatype to the data cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        private void WriteType<T>(T data)
        {
            // get the underlying type
            Type type = typeof(T);

            // ensure an existence of a container for the data type
            if (!_dataCache.ContainsKey(type))
            {
                _dataCache.Add(type, new DataContainer<T>());
            }

            // add a record to the container
            ((DataContainer<T>)_dataCache[type]).Add(data);
        }

        /// <summary>
        /// Finalizes any serializations to the underlying data file
        /// </summary>
        public void Dispose()
        {
            // Dispose flushes the buffered data but does not save the adapter. UpdateSource must
            // still be called to persist it.
            this.FlushAll();
        }
    }
}
