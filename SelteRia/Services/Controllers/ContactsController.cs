/*
 * Manages contacts: a person's list, the school's live and recycled lists, and adding, getting,
 * updating, recycling, restoring and deleting them. Batch calls take the body's contacts or
 * contactIds arrays.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class ContactsController : ServiceController
    {
        public Task<IEnumerable<Contact>> Add([FromBody] JObject body) => ContactData.AddContacts(body.Arg<Contact[]>("contacts"), RequestorId);

        /// <summary>
        /// Creates a new contact for the session's school, taking nothing from the body.
        /// </summary>
        public Task<TDS_Contact> AddNewSchool() => SchoolData.AddSchoolContact(SchoolId, RequestorId);

        public Task Delete([FromBody] JObject body) => ContactData.DeleteContacts(body.Arg<int[]>("contactIds"), RequestorId);

        public Task<Contact> Get([FromBody] JObject body) => ContactData.GetContact(body.Arg<int>("contactId"), RequestorId);

        /// <summary>
        /// Synchronous: the title list is returned directly, not as a Task.
        /// </summary>
        public IEnumerable<string> GetTitleList() => PersonData.GetTitleList(RequestorId);

        /// <summary>
        /// true lists the school's live contacts, and ListRecycledAll is the same call with false.
        /// </summary>
        public Task<IEnumerable<TDS_Contact>> ListAll() => SchoolData.GetSchoolContactList(SchoolId, true, RequestorId);

        public Task<IEnumerable<Contact>> List([FromBody] JObject body) => ContactData.GetContactList(body.Arg<int>("personId"), RequestorId);

        public Task<IEnumerable<TDS_Contact>> ListRecycledAll() => SchoolData.GetSchoolContactList(SchoolId, false, RequestorId);

        public Task Recycle([FromBody] JObject body) => ContactData.RecycleContacts(body.Arg<int[]>("contactIds"), RequestorId);

        public Task Restore([FromBody] JObject body) => ContactData.RestoreContacts(body.Arg<int[]>("contactIds"), RequestorId);

        public Task<IEnumerable<Contact>> Update([FromBody] JObject body) => ContactData.UpdateContacts(body.Arg<Contact[]>("contacts"), RequestorId);
    }
}
