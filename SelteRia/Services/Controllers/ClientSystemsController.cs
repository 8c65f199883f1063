/*
 * Manages the session school's client systems: adding, updating, listing, counting, fetching,
 * deleting, reissuing certificates, listing versions, and reading or setting which users belong to
 * each. Add and Update pass each item of the body's applications array to the data layer in turn
 * through OneByOne. The other methods are single data calls with the session's school and
 * requester.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class ClientSystemsController : ServiceController
    {
        /// <summary>
        /// 005 adds and updates a client system at a time: one call per item, in order.
        /// </summary>
        public Task<IEnumerable<ClientSystem>> Add([FromBody] JObject body) =>
            OneByOne(body.Arg<ClientSystem[]>("applications"), a => ClientSystemData.AddClientSystem(a, SchoolId, RequestorId));

        /// <summary>
        /// Update passes no SchoolId, unlike Add.
        /// </summary>
        public Task<IEnumerable<ClientSystem>> Update([FromBody] JObject body) =>
            OneByOne(body.Arg<ClientSystem[]>("applications"), a => ClientSystemData.UpdateClientSystem(a, RequestorId));

        public Task<IEnumerable<ClientSystem>> All() => ClientSystemData.GetClientSystemAll(SchoolId, RequestorId);

        public Task<int> Count() => ClientSystemData.GetClientSystemCount(SchoolId, RequestorId);

        public Task Delete([FromBody] JObject body) => ClientSystemData.DeleteClientSystem(body.Arg<int[]>("ids"), RequestorId);

        public Task<ClientSystem> Get([FromBody] JObject body) => ClientSystemData.GetClientSystem(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<int>> GetClientSystemMemberships([FromBody] JObject body) =>
            ClientSystemData.GetClientSystemMemberUserIds(SchoolId, body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// Takes several ids at once and returns a dictionary from int to user id lists, instead of
        /// one list per call.
        /// </summary>
        public Task<Dictionary<int, IEnumerable<int>>> GetSelectClientSystemMemberships([FromBody] JObject body) =>
            ClientSystemData.GetSelectClientSystemMemberUserIds(SchoolId, body.Arg<int[]>("ids"), RequestorId);

        public Task<IEnumerable<ClientSystem>> List() => ClientSystemData.GetClientSystemList(SchoolId, RequestorId);

        public Task<IEnumerable<ClientSystem>> Live() => ClientSystemData.GetClientSystemListLive(SchoolId, RequestorId);

        public Task<ClientSystem> New() => ClientSystemData.GetNewClientSystem(RequestorId);

        public Task<ClientSystem> ReissueCertificate([FromBody] JObject body) => ClientSystemData.ReissueCertificate(body.Arg<int>("id"), RequestorId);

        public Task SetClientSystemMemberships([FromBody] JObject body) =>
            ClientSystemData.SetClientSystemMemberUserIds(SchoolId, body.Arg<int>("id"), body.Arg<int[]>("userIds"), RequestorId);

        /// <summary>
        /// App access is the client system's membership (UserSystemAccesses); the management portal's group
        /// integration that 005's other form adds is written against a schema this product lacks.
        /// </summary>
        public Task SetAppAccessMemberships([FromBody] JObject body) => SetClientSystemMemberships(body);

        public Task<IEnumerable<ClientSystemVersion>> VersionList() => ClientSystemData.GetClientSystemVersionOfClientSystem(SchoolId, RequestorId, null, null);

        /// <summary>
        /// Each call is awaited before the next starts, so items are handled in array order and the
        /// results keep that order. An empty array gives an empty list. An exception stops the loop
        /// and propagates: earlier items are already done and later ones are never sent. A null
        /// items throws at the foreach.
        /// </summary>
        private static async Task<IEnumerable<T>> OneByOne<T>(IEnumerable<T> items, Func<T, Task<T>> call)
        {
            var results = new List<T>();
            foreach (var item in items)
                results.Add(await call(item));
            return results;
        }
    }
}
