/*
 * Base for persistence services that announce changes through one static PersistedChanged event
 * shared by every instance, passing the client id, the service key and the payload a subclass
 * builds in StateChangeData.
 */
using System;
using System.Threading.Tasks;
using ZenvaFen.Dependency;
using ZenvaFen.Extensions;

namespace ZenvaFen.Persistance
{

    public abstract class PersistanceService : Service
    {
        protected enum CountMode
        {
            List,
            Direct
        }

        public delegate void PersistedItemChanged(string clientId, string type, object changedData);

        public static event PersistedItemChanged? PersistedChanged;

        readonly string _key;

        protected CountMode _countMode = CountMode.Direct;

        public PersistanceService()
        {
            _key = GetKey();
        }

        protected virtual string GetKey()
        {
            return GetType().Name.ToCamelCase();
        }


        /// <summary>
        /// Releases with context id 0 and the current time.
        /// </summary>
        public async Task Release(string clientId = "")
        {
            await Release(clientId, 0L, DateTime.Now);
        }

        public async Task Release(string clientId, long contextId, DateTime? date = null)
        {
            if (clientId == null) clientId = "";

            // Copying the event to a local means a subscriber that leaves between the check and
            // the call cannot cause a null invocation, and StateChangeData runs only when someone
            // listens.
            var handler = PersistedChanged;
            if (handler != null)
                handler(clientId, GetKey(), await StateChangeData(contextId, date ?? DateTime.Now));
        }

        public abstract Task<object> StateChangeData(long contextId, DateTime? date);

        public bool IsCached() => false;

    }
}
