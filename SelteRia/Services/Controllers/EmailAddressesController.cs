/*
 * Manages a person's e-mail addresses by splitting the work between two classes: PersonData takes
 * the calls keyed by a person, and ContactData takes those keyed by a single address id or the
 * address text. Every action but Subscribed passes the session's requestor id. None passes the
 * school id, so the person or address id in the body alone picks the record.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model.Email;

namespace SelteRia.Services
{
    public class EmailAddressesController : ServiceController
    {
        /// <summary>
        /// AddNew takes one address string for a person and answers the stored record; AddPerson
        /// takes an array of address records under "emailAddresses" for the same "personId".
        /// </summary>
        public Task<TDS_EmailAddress> AddNew([FromBody] JObject body) => PersonData.AddPersonEmailAddress(body.Arg<int>("personId"), body.Arg<string>("address"), RequestorId);

        public Task<IEnumerable<TDS_EmailAddress>> AddPerson([FromBody] JObject body) =>
            PersonData.AddPersonEmailAddress(body.Arg<TDS_EmailAddress[]>("emailAddresses"), body.Arg<int>("personId"), RequestorId);

        public Task Delete([FromBody] JObject body) => ContactData.DeleteEmailAddress(body.Arg<int>("emailAddressId"), RequestorId);

        public Task<TDS_EmailAddress> Get([FromBody] JObject body) => ContactData.GetEmailAddress(body.Arg<int>("emailAddressId"), RequestorId);

        /// <summary>
        /// List and ListRecycled make the same call and differ only in the flag, true here and
        /// false there.
        /// </summary>
        public Task<IEnumerable<TDS_EmailAddress>> List([FromBody] JObject body) => PersonData.GetPersonEmailAddressList(body.Arg<int>("personId"), true, RequestorId);

        public Task<IEnumerable<TDS_EmailAddress>> ListRecycled([FromBody] JObject body) => PersonData.GetPersonEmailAddressList(body.Arg<int>("personId"), false, RequestorId);

        public TDS_EmailAddress New() => ContactData.GetNewEmailAddress(RequestorId);

        public Task<TDS_EmailAddress> Primary([FromBody] JObject body) => PersonData.GetPersonPrimaryEmailAddress(body.Arg<int>("personId"), RequestorId);

        public Task Recycle([FromBody] JObject body) => PersonData.RecyclePersonEmailAddress(body.Arg<int>("emailAddressId"), RequestorId);

        public Task Restore([FromBody] JObject body) => PersonData.RestorePersonEmailAddress(body.Arg<int>("emailAddressId"), RequestorId);

        /// <summary>005 answers whether the address is unsubscribed.</summary>
        public async Task<bool> Subscribed([FromBody] JObject body) => !await ContactData.GetEmailAddressUnsubscribed(body.Arg<string>("emailAddress"));

        /// <summary>
        /// Update passes null for the two middle arguments and no person id, so each record in
        /// "emailAddresses" goes to ContactData as sent.
        /// </summary>
        public Task<IEnumerable<TDS_EmailAddress>> Update([FromBody] JObject body) =>
            ContactData.UpdateEmailAddresses(body.Arg<TDS_EmailAddress[]>("emailAddresses"), null, null, RequestorId);
    }
}
