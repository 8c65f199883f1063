// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Two contact types are in use: Add, Get, List and Update work with Contact, while
    /// AddNewSchool, ListAll and ListRecycledAll work with TDS_Contact.
    /// </summary>
    public class ContactsClient : ServiceClientBase
    {
        public ContactsClient() : base("Contacts") { }

        public Task<ICollection<Contact>> Contacts_AddAsync(IEnumerable<Contact> contacts) => Call<ICollection<Contact>>(new { contacts });
        public Task<TDS_Contact> Contacts_AddNewSchoolAsync() => Call<TDS_Contact>(null);
        /// <summary>
        /// Delete, Recycle and Restore take id sequences and return a plain Task.
        /// </summary>
        public Task Contacts_DeleteAsync(IEnumerable<int> contactIds) => Call(new { contactIds });
        public Task<Contact> Contacts_GetAsync(int contactId) => Call<Contact>(new { contactId });
        /// <summary>
        /// Returns plain strings and sends no argument object.
        /// </summary>
        public Task<ICollection<string>> Contacts_GetTitleListAsync() => Call<ICollection<string>>(null);
        public Task<ICollection<TDS_Contact>> Contacts_ListAllAsync() => Call<ICollection<TDS_Contact>>(null);
        /// <summary>
        /// The only list filtered by person; ListAll and ListRecycledAll send no argument object.
        /// </summary>
        public Task<ICollection<Contact>> Contacts_ListAsync(int personId) => Call<ICollection<Contact>>(new { personId });
        public Task<ICollection<TDS_Contact>> Contacts_ListRecycledAllAsync() => Call<ICollection<TDS_Contact>>(null);
        public Task Contacts_RecycleAsync(IEnumerable<int> contactIds) => Call(new { contactIds });
        public Task Contacts_RestoreAsync(IEnumerable<int> contactIds) => Call(new { contactIds });
        public Task<ICollection<Contact>> Contacts_UpdateAsync(IEnumerable<Contact> contacts) => Call<ICollection<Contact>>(new { contacts });
    }
}
