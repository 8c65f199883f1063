/*
 * Base for readers that pull typed record sets from a file adapter and keep each set in a per-type
 * cache. ReadData returns a whole set, ReadNext walks one set record by record, and CacheData
 * preloads every set a subclass exposes.
 */
using System.Reflection;

namespace SelteRia.FileIO.Readers
{
    public abstract class DataFileReader
    {
        public DataFileReader() : this(null)
        {
        }
        public DataFileReader(IFileAdapter fileAdapter)
        {
            _fileAdapter = fileAdapter;
            _dataCache = new();
            _enumerators = new Dictionary<Type, System.Collections.IEnumerator>();
        }

        #region Methods

        public virtual void CacheData()
        {
            try
            {
                var subs = this.GetType().GetMethods();
                foreach (var item in subs)
                {
                    // The filter keeps the public parameterless Read methods. ReadData and
                    // ReadNext are skipped because they are generic and cannot be invoked unbound,
                    // and any Read method with parameters would make Invoke throw.
                    if (item.Name.StartsWith("Read") && !item.Name.Equals(nameof(ReadData)) && !item.Name.Equals(nameof(ReadNext)))
                    {
                        item.Invoke(this, new object[] { });
                    }
                }
            }
            catch (Exception e)
            {
                // Reflection wraps the invoked method's exception in a TargetInvocationException,
                // so rethrowing its inner exception surfaces the reader's own error.
                throw e.InnerException;
            }
        }
        
        public virtual DataContainer<T> ReadData<T>()
        {
            return LoadType<T>();
        }
        

        /// <summary>
        /// The first call for a type creates an enumerator and advances it to the first record, and
        /// each later call advances it before reading Current.
        /// </summary>
        public virtual T ReadNext<T>()
        {
            var type = typeof(T);

            if (!_enumerators.ContainsKey(type))
            {
                var data = LoadType<T>();
                _enumerators.Add(type, data.GetEnumerator());
                _enumerators[type].MoveNext();
            } 
            else
            {
                _enumerators[type].MoveNext();
            }

            return (T)_enumerators[type].Current;
        }

        /// <summary>
        /// The adapter is asked only once per type, and later calls cast the stored IDataContainer
        /// back to DataContainer&lt;T&gt;.
        /// </summary>
        private DataContainer<T> LoadType<T>()
        {
            var type = typeof(T);

            if (!_dataCache.ContainsKey(type))
                _dataCache.Add(type, _fileAdapter.ReadSourceData<T>());

            return (DataContainer<T>)_dataCache[type];
        }
        
        #endregion

        #region Private Members

        private readonly IFileAdapter _fileAdapter;

        private readonly Dictionary<Type, IDataContainer> _dataCache;

        /// <summary>
        /// Holds one enumerator per type for ReadNext, so each type keeps its own position
        /// independently of the others.
        /// </summary>
        private readonly Dictionary<Type, System.Collections.IEnumerator> _enumerators;

        #endregion
    }
}
