/*
 * Exposes the school's user roles for counting, listing and updating. Each action passes the base
 * controller's SchoolId and RequestorId, and the flag true, to UserRolesData.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class UserRolesController : ServiceController
    {
        public Task<int> Count() => UserRolesData.Count(SchoolId, true, RequestorId);

        public Task<IEnumerable<UserRole>> List() => UserRolesData.List(SchoolId, true, RequestorId);

        /// <summary>
        /// The edited role is read from the body's "role" key.
        /// </summary>
        public Task<UserRole> Update([FromBody] JObject body) => UserRolesData.Update(SchoolId, body.Arg<UserRole>("role"), RequestorId);
    }
}
