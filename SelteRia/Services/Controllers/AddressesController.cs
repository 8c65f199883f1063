/*
 * Handles addresses of people and schools: adding, listing live or recycled ones, recycling,
 * restoring, deleting and updating, each with the session's requester. Person addresses go through
 * PersonData, school addresses through SchoolData, and single-address reads, deletes and updates
 * through ContactData. In Add, personId is read inside the lambda, so it is fetched again for each
 * address and every address goes to the same person.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class AddressesController : ServiceController
    {
        /// <summary>005 adds one address a call.</summary>
        public Task<IEnumerable<TDS_Address>> Add([FromBody] JObject body) =>
            body.Arg<TDS_Address[]>("addresses").OneByOne(address => PersonData.AddPersonAddress(address, body.Arg<int>("personId"), RequestorId));

        public Task<TDS_Address> AddNew([FromBody] JObject body) => PersonData.AddPersonAddress(body.Arg<int>("personId"), RequestorId);

        /// <summary>
        /// Every address in the call goes to the one school in schoolId, in a single data call
        /// rather than one by one as in Add.
        /// </summary>
        public Task<IEnumerable<TDS_Address>> AddSchool([FromBody] JObject body) =>
            SchoolData.AddSchoolAddresses(body.Arg<TDS_Address[]>("addresses"), body.Arg<int>("schoolId"), null, null, RequestorId);

        public Task<TDS_Address> AddSchoolNew([FromBody] JObject body) => SchoolData.AddSchoolAddress(body.Arg<int>("schoolId"), RequestorId);

        public Task Delete([FromBody] JObject body) => ContactData.DeleteAddress(body.Arg<int>("addressId"), RequestorId);

        public Task<TDS_Address> Get([FromBody] JObject body) => ContactData.GetAddress(body.Arg<int>("addressId"), RequestorId);

        /// <summary>
        /// true asks for the live list, and ListRecycled is the same call with false.
        /// </summary>
        public Task<IEnumerable<TDS_Address>> List([FromBody] JObject body) => PersonData.GetPersonAddressList(body.Arg<int>("personId"), true, RequestorId);

        public Task<IEnumerable<TDS_Address>> ListRecycled([FromBody] JObject body) => PersonData.GetPersonAddressList(body.Arg<int>("personId"), false, RequestorId);

        public Task<IEnumerable<TDS_Address>> ListSchoolRecycled([FromBody] JObject body) => SchoolData.GetSchoolAddressList(body.Arg<int>("schoolId"), false, RequestorId);

        public TDS_Address New() => ContactData.GetNewAddress(RequestorId);

        public Task Recycle([FromBody] JObject body) => PersonData.RecyclePersonAddress(body.Arg<int>("addressId"), RequestorId);

        public Task Restore([FromBody] JObject body) => PersonData.RestorePersonAddress(body.Arg<int>("addressId"), RequestorId);

        /// <summary>
        /// Takes no schoolId, unlike SchoolList, and returns a dictionary keyed by int instead of a
        /// list.
        /// </summary>
        public Task<Dictionary<int, TDS_Address>> SchoolListAll() => SchoolData.GetSchoolAddressList(true, RequestorId);

        public Task<IEnumerable<TDS_Address>> SchoolList([FromBody] JObject body) => SchoolData.GetSchoolAddressList(body.Arg<int>("schoolId"), true, RequestorId);

        public Task<IEnumerable<TDS_Address>> Update([FromBody] JObject body) => ContactData.UpdateAddresses(body.Arg<TDS_Address[]>("addresses"), null, null, RequestorId);
    }
}
