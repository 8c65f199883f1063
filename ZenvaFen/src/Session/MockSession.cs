/*
 * Implements ISession as one shared object whose reads and writes go through a cache client with
 * an "_" key prefix. When a cache call throws, it falls back to a static dictionary. The key list
 * is kept on the instance, so Keys and Clear cover only keys set through this object, while the
 * values themselves live outside it. CommitAsync and LoadAsync do nothing because each Set and
 * Remove blocks until its cache call finishes.
 */
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Nito.AsyncEx.Synchronous;

namespace ZenvaFen.Session
{
    /// <summary>
    /// Process-wide ISession used when no HTTP session is available. Values go to the shared cache
    /// under keys that are not scoped by school (the school claim itself may be stored here), and
    /// the static dictionary is used only when a cache call throws.
    /// </summary>
    public class MockSession : ISession
    {
        private static MockSession _instance;
        private string _id = Guid.NewGuid().ToString();
        private List<string> _keys = new List<string>();
        private static readonly ZenvaFen.Caching.CacheClient _store = new ZenvaFen.Caching.CacheClient();
        private static Dictionary<string, byte[]>? _appData;
        /// <summary>
        /// Built on first use, and touched only from the catch blocks of cache calls.
        /// </summary>
        private static Dictionary<string, byte[]> AppData {  
            get {
                if (_appData == null)
                    _appData = new Dictionary<string, byte[]>();
                return _appData;
            } 
        }

        /// <summary>
        /// Created on first access. The constructor is private, so this property is the only way to
        /// get an instance.
        /// </summary>
        public static MockSession Instance
        { 
            get
            {
                if (_instance == null)
                    _instance = new MockSession();
                return _instance;
            }
        }

        private MockSession()
        {
        }

        public bool IsAvailable => true;

        public string Id => _id;

        public IEnumerable<string> Keys => _keys;

        public void Clear()
        {
            // Remove takes the key out of _keys, so the list shrinks on each pass and the loop
            // ends when it is empty.
            while (_keys.Any())
                Remove(_keys.First());
        }

        public Task CommitAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            return Task.CompletedTask;
        }

        public Task LoadAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            return Task.CompletedTask;
        }

        public void Remove(string key)
        {
            _keys.Remove(key);
            try
            {
                // WaitAndUnwrapException blocks on the async cache call and rethrows its original
                // exception, which is what lets the catch below see cache failures.
                _store.Remove("_" + key).WaitAndUnwrapException();
            }
            catch
            {
                if (AppData.ContainsKey(key))
                    AppData.Remove(key);
            }
        }

        public void Set(string key, byte[] value)
        {
            // The key is recorded before the store attempt, so it appears in Keys even when the
            // value lands only in the fallback dictionary.
            if (!_keys.Contains(key))
                _keys.Add(key);
            try
            {
                _store.Store<object>("_" + key, value).WaitAndUnwrapException();
            }
            catch
            {
                // Removing first turns the Add into a replace, since Dictionary.Add throws on a
                // duplicate key.
                if (AppData.ContainsKey(key))
                    AppData.Remove(key);
                AppData.Add(key, value);
            }
        }

        public bool TryGetValue(string key, out byte[]? value)
        {
            try
            {
                try
                {
                    // Any value the cache returns without throwing counts as found, including
                    // null. The fallback dictionary is consulted only when the cache call throws.
                    value = _store.Get<byte[]>("_" + key).WaitAndUnwrapException()!;
                    return true;
                }
                catch
                {
                    if (AppData.ContainsKey(key))
                    {
                        value = AppData[key];
                        return true;
                    }

                    value = null;
                    return false;
                }
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }
    }
}
