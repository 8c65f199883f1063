/*
 * Maps JSON-body endpoints for phone numbers onto PersonData and ContactData, reading ids or
 * number arrays from named body keys and always passing RequestorId last. Calls tied to a person
 * (adding, listing, recycling, restoring) go through PersonData. Calls on a single number (get,
 * delete, update) and the blank number from New go through ContactData.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class PhoneNumbersController : ServiceController
    {
        public Task<IEnumerable<NORLAVEX_Number>> Add([FromBody] JObject body) => PersonData.AddPersonNumbers(body.Arg<NORLAVEX_Number[]>("numbers"), body.Arg<int>("personId"), RequestorId);

        /// <summary>
        /// Unlike Add, this reads no number from the body, only personId.
        /// </summary>
        public Task<NORLAVEX_Number> AddNew([FromBody] JObject body) => PersonData.AddPersonNumber(body.Arg<int>("personId"), RequestorId);

        public Task Delete([FromBody] JObject body) => ContactData.DeleteNumber(body.Arg<int>("numberId"), RequestorId);

        public Task<NORLAVEX_Number> Get([FromBody] JObject body) => ContactData.GetNumber(body.Arg<int>("numberId"), RequestorId);

        public Task<IEnumerable<NORLAVEX_Number>> List([FromBody] JObject body) => PersonData.GetPersonNumberList(body.Arg<int>("personId"), true, RequestorId);

        /// <summary>
        /// This makes the same call as List but passes false instead of true; that flag is the only
        /// difference between the two endpoints.
        /// </summary>
        public Task<IEnumerable<NORLAVEX_Number>> ListRecycled([FromBody] JObject body) => PersonData.GetPersonNumberList(body.Arg<int>("personId"), false, RequestorId);

        public NORLAVEX_Number New() => ContactData.GetNewNumber(RequestorId);

        public Task Recycle([FromBody] JObject body) => PersonData.RecyclePersonNumber(body.Arg<int>("numberId"), RequestorId);

        public Task Restore([FromBody] JObject body) => PersonData.RestorePersonNumber(body.Arg<int>("numberId"), RequestorId);

        public Task<IEnumerable<NORLAVEX_Number>> Update([FromBody] JObject body) => ContactData.UpdateNumbers(body.Arg<NORLAVEX_Number[]>("numbers"), null, null, RequestorId);
    }
}
