using ZenvaFen.Extensions;

using System;
using System.Threading.Tasks;

namespace ZenvaFen.Persistance
{
    /// <summary>
    /// Base for services with cached data; Release raises the static PersistedChanged event so
    /// listeners can refresh a client's data for a link id.
    /// </summary>
    public abstract class LinkedPersistanceService : Service
    {
        private readonly string _key;
        protected enum CountMode {
            /// <summary>
            /// The class has to implement a count by list function, for the services effective item count
            /// This data is used by the persistance layer and as such can become out of date if the data 
            /// is changed after caching
            /// </summary>
            List,
            /// <summary>
            /// The class will count the backed dataset directly, providing the count does not get persisted 
            /// the database will maintain an up to date status of the dataset
            /// </summary>
            Direct
        }
        protected CountMode _countMode = CountMode.Direct;
        public delegate void PersistedItemChanged(string clientId, long linkId, string type, object changedData);
        /// <summary>
        /// Static, so one subscriber list is shared by every derived service; handlers tell
        /// services apart by the type key.
        /// </summary>
        public static event PersistedItemChanged PersistedChanged;
        public LinkedPersistanceService()
        {
            // GetKey is virtual and runs in the base constructor, so overrides run before derived
            // constructors and must not rely on their fields.
            _key = GetKey();
        }
        protected virtual string GetKey()
        {
            return GetType().Name.ToCamelCase();
        }
        public virtual bool MustSpecifyParent() => false;
        /// <summary>
        /// Release for no linked item and empty state
        /// </summary>
        public async Task Release(string clientId="")
        {
            // Link id 0 and the current time, with state data fetched.
            await Release(clientId, 0, DateTime.Now, false);

        }
        /// <summary>
        /// Release the persisted data, if there are any, when there is a change
        /// </summary>
        /// <param name="clientId">Specify the client id (application store id, blank for current user)</param>
        /// <param name="linkId">Specify an id where the service uses it</param>
        /// <param name="date">Target date for any time based operations</param>
        /// <param name="skipState">Set to true if this was called from a process that already has the state information</param>
        public async Task Release(string clientId, long linkId, DateTime? date = null, bool skipState = false)
        {
            // A null client id is sent as empty, meaning the current user.
            clientId = clientId ?? "";
            // With no subscribers the ?. skips the arguments too, so StateChangeData is not
            // called. With skipState listeners get null data.
            PersistedChanged?.Invoke(clientId, linkId, GetKey(), skipState ? null : await StateChangeData(linkId, date ?? DateTime.Now));
        }

        public bool IsCached() => false;
        /// <summary>
        /// Providing static property of this service linked for the client and any state data
        /// </summary>
        public abstract Task<object> StateChangeData(long linkId, DateTime? date);
    }


}
