/*
 * Forwards contact operations as static async calls, each creating its own
 * ServicesClient<ContactsClient>, awaiting one remote operation and disposing the wrapper before
 * returning. Two groups share this pattern: calls on Contact records, keyed by person or contact
 * ids, and calls on TDS_Contact records, which go through the operations with All or School in
 * their names. No state is kept between calls.
 */
using BrataZo.Services;

namespace BrataZo.Client
{
    public class Contacts
    {
        //Get unique list of job titles
        public static async System.Threading.Tasks.Task<System.Collections.Generic.ICollection<string>> GetTitleList()
        {
            System.Collections.Generic.ICollection<string> result = new System.Collections.Generic.List<string>();
            using (var client = new ServicesClient<ContactsClient>())
            {
                // The await sits inside the using block, so the ServicesClient is disposed only
                // after the titles have arrived.
                result = await client.GetClient().Contacts_GetTitleListAsync();
            }
            return result;
        }

        //List - by persons
        public static async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Contact>> List(System.Int32 personId)
        {
            System.Collections.Generic.IEnumerable<Contact> result;
            using (var client = new ServicesClient<ContactsClient>())
            {
                // Filters by person id, not contact id; it returns every Contact the service links
                // to that person.
                result = await client.GetClient().Contacts_ListAsync(personId);
            }
            return result;
        }
        //Get
        public static async System.Threading.Tasks.Task<Contact> Get(System.Int32 contactId)
        {
            Contact result;
            using (var client = new ServicesClient<ContactsClient>())
            {
                // The contact id is passed through unchecked, so how an unknown id is handled is
                // up to the service.
                result = await client.GetClient().Contacts_GetAsync(contactId);
            }
            return result;
        }
        //Add
        public static async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Contact>> Add(System.Collections.Generic.IEnumerable<Contact> contacts)
        {
            System.Collections.Generic.IEnumerable<Contact> result;
            using (var client = new ServicesClient<ContactsClient>())
            {
                // One call carries the whole batch, and the returned sequence is the service's
                // copy, not the caller's input.
                result = await client.GetClient().Contacts_AddAsync(contacts);
            }
            return result;
        }
        //Update
        public static async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Contact>> Update(System.Collections.Generic.IEnumerable<Contact> contacts)
        {
            System.Collections.Generic.IEnumerable<Contact> result;
            using (var client = new ServicesClient<ContactsClient>())
            {
                // Same batch shape as Add: the service reply, not the input, is what the method
                // returns.
                result = await client.GetClient().Contacts_UpdateAsync(contacts);
            }
            return result;
        }

        //SOFT DELETE
        public static async System.Threading.Tasks.Task Recycle(System.Collections.Generic.IEnumerable<System.Int32> contactIds)
        {
            using (var client = new ServicesClient<ContactsClient>())
            {
                // Recycle, Restore and Delete take the same id sequence and return nothing, so the
                // only sign of failure is an exception from the awaited call.
                await client.GetClient().Contacts_RecycleAsync(contactIds);
            }
        }
        //UNDO SOFT DELETE
        public static async System.Threading.Tasks.Task Restore(System.Collections.Generic.IEnumerable<System.Int32> contactIds)
        {
            using (var client = new ServicesClient<ContactsClient>())
            {
                // Passes the same kind of id list as Recycle to the matching restore operation.
                await client.GetClient().Contacts_RestoreAsync(contactIds);
            }
        }
        //HARD DELETE
        public static async System.Threading.Tasks.Task Delete(System.Collections.Generic.IEnumerable<System.Int32> contactIds)
        {
            using (var client = new ServicesClient<ContactsClient>())
            {
                // Unlike Recycle, this calls the service's delete operation directly.
                await client.GetClient().Contacts_DeleteAsync(contactIds);
            }
        }

        //LIST (schools)
        public static async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<TDS_Contact>> ListSchool()
        {
            System.Collections.Generic.IEnumerable<TDS_Contact> result;
            using (var client = new ServicesClient<ContactsClient>())
            {
                // The wrapper name and the service operation differ: ListSchool calls
                // Contacts_ListAllAsync and returns TDS_Contact items, not Contact.
                result = await client.GetClient().Contacts_ListAllAsync();
            }
            return result;
        }
        //LIST (recycle schools)
        public static async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<TDS_Contact>> ListSchoolRecycled()
        {
            System.Collections.Generic.IEnumerable<TDS_Contact> result;
            using (var client = new ServicesClient<ContactsClient>())
            {
                // This is the recycled counterpart of ListSchool and returns the same TDS_Contact
                // type.
                result = await client.GetClient().Contacts_ListRecycledAllAsync();
            }
            return result;
        }
        //NEW SCHOOL
        public static async System.Threading.Tasks.Task<TDS_Contact> AddSchoolNew()
        {
            TDS_Contact result;
            using (var client = new ServicesClient<ContactsClient>())
            {
                // Takes no arguments; the new TDS_Contact is created by the service and returned
                // as it arrives.
                result = await client.GetClient().Contacts_AddNewSchoolAsync();
            }
            return result;
        }

    }
}
