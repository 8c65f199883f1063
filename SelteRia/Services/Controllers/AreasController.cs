/*
 * Manages a school's areas: adding, updating, archiving, listing archives, deleting, counting,
 * checking a code and importing from a TDF. Every call is scoped to the session's SchoolId, and
 * all but the code check also pass the requester on.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class AreasController : ServiceController
    {
        public Task<IEnumerable<Area>> Add([FromBody] JObject body) => AreaData.AddArea(body.Arg<Area[]>("areas"), SchoolId, RequestorId);

        public Task Archive([FromBody] JObject body) => AreaData.ArchiveAreas(body.Arg<int[]>("areaIds"), SchoolId, RequestorId);

        public Task<IEnumerable<Area>> Archives() => AreaData.GetAreaArchives(SchoolId, RequestorId);

        /// <summary>
        /// areaId is sent along with the code to AreaData.CodeInUse, and the check covers the
        /// session's school only.
        /// </summary>
        public Task<bool> AreaCodeInUse([FromBody] JObject body) => AreaData.CodeInUse(body.Arg<string>("code"), body.Arg<int>("areaId"), SchoolId);

        public Task<int> Count() => AreaData.CountArea(SchoolId, RequestorId);

        public Task Delete([FromBody] JObject body) => AreaData.DeleteAreas(body.Arg<int[]>("areaIds"), SchoolId, RequestorId);

        /// <summary>
        /// This is the only call here that also takes AuthenticationId and the Logger.
        /// </summary>
        public Task<NORLAVEX_ImportLog> ImportFromTDF([FromBody] JObject body) =>
            AreaData.ImportFromTDF(SchoolId, body.Arg<int>("tdfId"), RequestorId, AuthenticationId, Logger);

        public Task<IEnumerable<Area>> List() => AreaData.GetAreaList(SchoolId, RequestorId);

        public Task<IEnumerable<Area>> Update([FromBody] JObject body) => AreaData.UpdateArea(body.Arg<Area[]>("areas"), SchoolId, RequestorId);
    }
}
