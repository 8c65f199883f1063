/*
 * Synchronous wrappers for the subscriptions service. Each instance method opens a fresh
 * ServicesClient<SubscriptionsClient>, starts one async service call and blocks on it with
 * Nito.AsyncEx's WaitAndUnwrapException. That call waits on the calling thread and rethrows the
 * task's original exception rather than an AggregateException. The class has no fields, so
 * instances carry no state between calls and the methods can be used in any order.
 */
using System.Linq;
using Nito.AsyncEx.Synchronous;

namespace BrataZo.Client
{
    internal class Subscriptions
    {
        /// <summary>
        /// The initial 0 is replaced by the service result; if the call fails, the exception is
        /// rethrown and nothing is returned.
        /// </summary>
        public int Count()
        {
            var count = 0;
            using (var client = new Services.ServicesClient<Services.SubscriptionsClient>())
            {
                count = client.GetClient().Subscriptions_CountAsync().WaitAndUnwrapException();
            }

            return count;
        }

        public Subscription Get(int itemId)
        {
            Subscription result = null;
            using (var client = new Services.ServicesClient<Services.SubscriptionsClient>())
            {
                result = client.GetClient().Subscriptions_GetAsync(itemId).WaitAndUnwrapException();
            }

            return result;
        }

        public System.Collections.Generic.ICollection<Subscription> List()
        {
            System.Collections.Generic.ICollection<Subscription> result = null;
            using (var client = new Services.ServicesClient<Services.SubscriptionsClient>())
            {
                result = client.GetClient().Subscriptions_ListAsync().WaitAndUnwrapException();
            }

            return result;
        }

        /// <summary>
        /// items.ToArray() copies the collection into an array for the service call, and a null
        /// items throws ArgumentNullException after the client is created but before any request is
        /// sent. The result is the collection the service sends back.
        /// </summary>
        public System.Collections.Generic.ICollection<Subscription> Add(System.Collections.Generic.ICollection<Subscription> items)
        {
            System.Collections.Generic.ICollection<Subscription> result = null;
            using (var client = new Services.ServicesClient<Services.SubscriptionsClient>())
            {
                result = client.GetClient().Subscriptions_AddAsync(items.ToArray()).WaitAndUnwrapException();
            }

            return result;
        }

        /// <summary>
        /// As with Add, the return value is the service's collection, not the passed-in items.
        /// </summary>
        public System.Collections.Generic.ICollection<Subscription> Update(System.Collections.Generic.ICollection<Subscription> items)
        {
            System.Collections.Generic.ICollection<Subscription> result = null;
            using (var client = new Services.ServicesClient<Services.SubscriptionsClient>())
            {
                result = client.GetClient().Subscriptions_UpdateAsync(items.ToArray()).WaitAndUnwrapException();
            }

            return result;
        }

        /// <summary>
        /// Blocks until the service finishes the delete; there is no result, but a failure still
        /// surfaces as the original exception.
        /// </summary>
        public void Delete(int itemId)
        {
            using var client = new Services.ServicesClient<Services.SubscriptionsClient>();
            client.GetClient().Subscriptions_DeleteAsync(itemId).WaitAndUnwrapException();
        }

        public System.Collections.Generic.ICollection<SystemLogEntry> Read(int itemId)
        {
            System.Collections.Generic.ICollection<SystemLogEntry> result = null;
            using (var client = new Services.ServicesClient<Services.SubscriptionsClient>())
            {
                result = client.GetClient().Subscriptions_ReadAsync(itemId).WaitAndUnwrapException();
            }

            return result;
        }

        /// <summary>
        /// pageSize is passed through unchanged with no range check here, so any limits on it are
        /// applied by the service.
        /// </summary>
        public System.Collections.Generic.ICollection<SystemLogEntry> ReadPage(int itemId, int pageSize)
        {
            System.Collections.Generic.ICollection<SystemLogEntry> result = null;
            using (var client = new Services.ServicesClient<Services.SubscriptionsClient>())
            {
                result = client.GetClient().Subscriptions_ReadPageAsync(itemId, pageSize).WaitAndUnwrapException();
            }

            return result;
        }
    }
}
