/*
 * Maintains the school's faculty records through FacultyData. Batch add and update read the body
 * key "items", archive and delete take an "ids" array, and the rest are reads of the active list,
 * the archives and the count.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class FacultiesController : ServiceController
    {
        public Task<IEnumerable<Faculty>> Add([FromBody] JObject body) => FacultyData.AddFaculties(body.Arg<Faculty[]>("items"), SchoolId, RequestorId);

        public Task Archive([FromBody] JObject body) => FacultyData.ArchiveFaculties(body.Arg<int[]>("ids"), SchoolId, RequestorId);

        public Task<IEnumerable<Faculty>> Archives() => FacultyData.GetFacultyArchives(SchoolId, RequestorId);

        public Task<int> Count() => FacultyData.GetFacultyCount(SchoolId, RequestorId);

        public Task Delete([FromBody] JObject body) => FacultyData.DeleteFaculties(body.Arg<int[]>("ids"), SchoolId, RequestorId);

        /// <summary>
        /// The import reads from the TDF whose id is "tdfId" and passes the session's
        /// authentication id and the controller's Logger. It answers the import log.
        /// </summary>
        public Task<NORLAVEX_ImportLog> ImportFromTDF([FromBody] JObject body) =>
            FacultyData.ImportFromTDF(SchoolId, body.Arg<int>("tdfId"), RequestorId, AuthenticationId, Logger);

        public Task<IEnumerable<Faculty>> List() => FacultyData.GetFacultyList(SchoolId, RequestorId);

        public Task<IEnumerable<Faculty>> Update([FromBody] JObject body) => FacultyData.UpdateFaculties(body.Arg<Faculty[]>("items"), SchoolId, RequestorId);
    }
}
