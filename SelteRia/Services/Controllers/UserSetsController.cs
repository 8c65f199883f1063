/*
 * Lets the caller answer, inspect or find the requestor of a user set. Every action reads the
 * set's GUID from the body key "setId" and passes it, with RequestorId, to UserData.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class UserSetsController : ServiceController
    {
        /// <summary>
        /// The body's "response" boolean is the caller's answer to the set.
        /// </summary>
        public Task ActionUserSet([FromBody] JObject body) => UserData.ActionUserSet(body.Arg<Guid>("setId"), body.Arg<bool>("response"), RequestorId);

        public Task<IEnumerable<User>> GetUserSet([FromBody] JObject body) => UserData.GetUserSetDetails(body.Arg<Guid>("setId"), RequestorId);

        public Task<User> GetUserSetRequestor([FromBody] JObject body) => UserData.GetUserSetRequestor(body.Arg<Guid>("setId"), RequestorId);
    }
}
