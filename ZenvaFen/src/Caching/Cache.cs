/*
 * Wraps the shared CacheClient so every key is prefixed with the current session's SchoolID claim,
 * letting callers read, store and remove values per school without building keys themselves. The
 * single instance is reached through Default, whose first use creates the CacheClient held in a
 * static field; the data methods and Dispose forward to that client.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenvaFen.Session;

namespace ZenvaFen.Caching
{
	public class Cache : IDisposable
	{
		private static CacheClient _client;
        private static Cache _instance;

        private Cache()
		{
            _client = new CacheClient();
		}

		private string GetKey(string name)
		{
			// For SchoolID 12 and name "menu" the key becomes "12_menu"; CacheClient then adds its
			// own application prefix in front.
			return SessionAccess.GetClaim("SchoolID") + "_" + name;
		}

		public async Task<T> Get<T>(string name)
		{
            return await _client.Get<T>(GetKey(name));
		}

		public async Task Set(string name, Object value)
		{
            await _client.Store<object>(GetKey(name), value);
		}

		public async Task Add(string name, Object value, TimeSpan expiry, TimeSpan? absolute = null)
		{
            await _client.Store(GetKey(name), value, expiry, absolute);
		}

		public async Task Remove(string name)
		{
            await _client.Remove(GetKey(name));
		}

        public static Cache Default
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Cache();
                }
                return _instance;
            }
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
