/*
 * Wraps the email address service for people and schools: listing live and recycled addresses,
 * fetching one address, the primary address or a new record, checking a subscription, adding,
 * updating, recycling, restoring and deleting. Every method creates its own ServicesClient for
 * EmailAddressesClient and awaits one service operation within a using block. Where there is a
 * result, it is stored in a local and returned after the client has been disposed. No state is
 * shared between methods, so they can be called in any order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class EmailAddresses
    {
        /// <summary>
        /// The result is copied to a local inside the using block and returned after it, so the
        /// client is disposed before the caller sees the list. If the service call throws, the
        /// using block still disposes the client and the exception propagates to the caller.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_EmailAddress>> ListPerson(int personId)
        {
            IEnumerable<NORLAVEX_EmailAddress> emailAddresses;
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                emailAddresses = await client.GetClient().EmailAddresses_ListAsync(personId);
            }

            return emailAddresses;
        }
        /// <summary>
        /// Same pattern as ListPerson but calls the recycled-list operation; it pairs with Recycle
        /// and Restore, which act on a single address id.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_EmailAddress>> ListPersonRecycled(int personId)
        {
            IEnumerable<NORLAVEX_EmailAddress> emailAddresses;
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                emailAddresses = await client.GetClient().EmailAddresses_ListRecycledAsync(personId);
            }

            return emailAddresses;
        }
        public static async Task<NORLAVEX_EmailAddress> Primary(int personId)
        {
            NORLAVEX_EmailAddress emailAddress;
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                emailAddress = await client.GetClient().EmailAddresses_PrimaryAsync(personId);
            }

            return emailAddress;
        }
        public static async Task<NORLAVEX_EmailAddress> Get(int emailAddressId)
        {
            NORLAVEX_EmailAddress emailAddress;
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                emailAddress = await client.GetClient().EmailAddresses_GetAsync(emailAddressId);
            }

            return emailAddress;
        }
        /// <summary>
        /// Builds nothing locally; the returned address object comes entirely from the service.
        /// </summary>
        public static async Task<NORLAVEX_EmailAddress> New()
        {
            NORLAVEX_EmailAddress emailAddress;
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                emailAddress = await client.GetClient().EmailAddresses_NewAsync();
            }

            return emailAddress;
        }
        /// <summary>
        /// The initial false is always overwritten by the awaited reply, and if the call throws,
        /// the exception reaches the caller instead of a false result.
        /// </summary>
        public static async Task<bool> Subscribed(string emailAddress)
        {
            bool result = false;
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                result = await client.GetClient().EmailAddresses_SubscribedAsync(emailAddress);
            }
            return result;
        }
        /// <summary>
        /// Sends only the owner id and the raw address string, and returns the object the service
        /// produced rather than one built here.
        /// </summary>
        public static async Task<NORLAVEX_EmailAddress> AddPersonNew(int personId, string address)
        {
            NORLAVEX_EmailAddress emailAddress;
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                emailAddress = await client.GetClient().EmailAddresses_AddNewAsync(personId, address);
            }

            return emailAddress;
        }
        /// <summary>
        /// Reassigns the emailAddresses parameter to the service's reply, so the caller gets the
        /// returned collection, which need not be the same instance it passed in.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_EmailAddress>> AddPerson(int personId, IEnumerable<NORLAVEX_EmailAddress> emailAddresses)
        {
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                emailAddresses = await client.GetClient().EmailAddresses_AddPersonAsync(personId, emailAddresses);
            }

            return emailAddresses;
        }
        public static async Task<IEnumerable<NORLAVEX_EmailAddress>> Update(IEnumerable<NORLAVEX_EmailAddress> emailAddresses)
        {
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                emailAddresses = await client.GetClient().EmailAddresses_UpdateAsync(emailAddresses);
            }

            return emailAddresses;
        }
        /// <summary>
        /// Recycle, Restore and Delete each act on one address id and return nothing, so a caller
        /// that needs the new state must list again.
        /// </summary>
        public static async Task Recycle(int emailAddressId)
        {
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                await client.GetClient().EmailAddresses_RecycleAsync(emailAddressId);
            }
        }
        public static async Task Restore(int emailAddressId)
        {
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                await client.GetClient().EmailAddresses_RestoreAsync(emailAddressId);
            }
        }
        public static async Task Delete(int emailAddressId)
        {
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                await client.GetClient().EmailAddresses_DeleteAsync(emailAddressId);
            }
        }

        public static async Task<IEnumerable<NORLAVEX_EmailAddress>> ListSchool(int schoolId)
        {
            IEnumerable<NORLAVEX_EmailAddress> emailAddresses;
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                emailAddresses = await client.GetClient().EmailAddresses_ListAsync(schoolId);
            }

            return emailAddresses;
        }
        public static async Task<IEnumerable<NORLAVEX_EmailAddress>> ListSchoolRecycled(int schoolId)
        {
            IEnumerable<NORLAVEX_EmailAddress> emailAddresses;
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                emailAddresses = await client.GetClient().EmailAddresses_ListRecycledAsync(schoolId);
            }

            return emailAddresses;
        }
        /// <summary>
        /// Returns after the using block exits, so the client is disposed before the caller
        /// receives the new address.
        /// </summary>
        public static async Task<NORLAVEX_EmailAddress> AddSchoolNew(int schoolId, string address)
        {
            NORLAVEX_EmailAddress emailAddress;
            using (var client = new ServicesClient<EmailAddressesClient>())
            {
                emailAddress = await client.GetClient().EmailAddresses_AddNewAsync(schoolId, address);
            }
            return emailAddress;
        }
    }
}
