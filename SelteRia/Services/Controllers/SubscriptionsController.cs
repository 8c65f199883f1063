using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    /// <summary>
    /// The caller's subscriptions to the change log of a kind of data at its school.
    /// </summary>
    public class SubscriptionsController : ServiceController
    {
        /// <summary>The most log entries SubscriptionData.Read gives at a time.</summary>
        private const int ReadPageSize = 200;

        public Task<IEnumerable<Subscription>> Add([FromBody] JObject body) => SubscriptionData.Add(SchoolId, AtSchool(body.Arg<Subscription[]>("items")), RequestorId);

        public Task<IEnumerable<Subscription>> Update([FromBody] JObject body) => SubscriptionData.Update(body.Arg<Subscription[]>("items"), RequestorId);

        public Task<int> Count() => SubscriptionData.Count(SchoolId, RequestorId);

        public Task<IEnumerable<Subscription>> List() => SubscriptionData.List(SchoolId, RequestorId);

        public Task<Subscription> Get([FromBody] JObject body) => SubscriptionData.Get(body.Arg<int>("itemId"), RequestorId);

        public Task Delete([FromBody] JObject body) => SubscriptionData.Delete([body.Arg<int>("itemId")], RequestorId);

        public Task<IEnumerable<SystemLogEntry>> Read([FromBody] JObject body) => SubscriptionData.Read(body.Arg<int>("itemId"), ReadPageSize, RequestorId);

        /// <summary>
        /// A subscription's school is no data member (the wire leaves it out): the server sets it, the session's.
        /// </summary>
        private Subscription[] AtSchool(Subscription[] items)
        {
            foreach (var item in items)
                item.SchoolID = SchoolId;
            return items;
        }

        public Task<IEnumerable<SystemLogEntry>> ReadPage([FromBody] JObject body) => SubscriptionData.Read(body.Arg<int>("itemId"), body.Arg<int>("pageSize"), RequestorId);
    }
}
