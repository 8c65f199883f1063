/*
 * Passes term-date records from the "termDates" key to TermDateData, scoped by SchoolId and
 * RequestorId.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Services
{
    public class TermDatesController : ServiceController
    {
        public Task<IEnumerable<TermDates>> Add([FromBody] JObject body) => TermDateData.AddTermDates(body.Arg<TermDates[]>("termDates"), SchoolId, RequestorId);

        /// <summary>
        /// The single "id" is wrapped in a one-element collection so the batch DeleteTermDates also
        /// handles a one-item delete.
        /// </summary>
        public Task Delete([FromBody] JObject body) => TermDateData.DeleteTermDates([body.Arg<int>("id")], SchoolId, RequestorId);

        public Task<IEnumerable<TermDates>> List() => TermDateData.ListTermDates(SchoolId, RequestorId);

        public Task<IEnumerable<TermDates>> Update([FromBody] JObject body) => TermDateData.UpdateTermDates(body.Arg<TermDates[]>("termDates"), SchoolId, RequestorId);
    }
}
