/*
 * Exposes a school's subjects to the client. Each action reads its named arguments from the JSON
 * body and passes them, with the caller's SchoolId and RequestorId, to one SubjectData call. That
 * call's result is the reply, and the controller holds no state of its own.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class SubjectsController : ServiceController
    {
        /// <summary>
        /// The whole subjects array goes to SubjectData in one call, unlike the task controllers,
        /// which pass items over one at a time.
        /// </summary>
        public Task<IEnumerable<Subject>> Add([FromBody] JObject body) => SubjectData.AddSubjects(body.Arg<Subject[]>("subjects"), SchoolId, RequestorId);

        public Task Archive([FromBody] JObject body) => SubjectData.ArchiveSubjects(body.Arg<int[]>("subjectIds"), SchoolId, RequestorId);

        public Task<IEnumerable<Subject>> Archives() => SubjectData.GetSubjectArchives(SchoolId, RequestorId);

        public Task<int> Count() => SubjectData.CountSubject(SchoolId, RequestorId);

        public Task Delete([FromBody] JObject body) => SubjectData.DeleteSubjects(body.Arg<int[]>("subjectIds"), SchoolId, RequestorId);

        /// <summary>
        /// The imports take SchoolId first and the file id second, the reverse of the other calls
        /// here, so keep that order when editing.
        /// </summary>
        public Task<NORLAVEX_ImportLog> ImportFromSOF([FromBody] JObject body) =>
            SubjectData.ImportFromSOF(SchoolId, body.Arg<int>("sofId"), RequestorId, AuthenticationId, Logger);

        public Task<NORLAVEX_ImportLog> ImportFromTDF([FromBody] JObject body) =>
            SubjectData.ImportFromTDF(SchoolId, body.Arg<int>("tdfId"), RequestorId, AuthenticationId, Logger);

        public Task<IEnumerable<Subject>> List() => SubjectData.GetSubjectList(SchoolId, RequestorId);

        /// <summary>The client names the subject's id userId.</summary>
        public Task<bool> SubjectCodeInUse([FromBody] JObject body) => SubjectData.CodeInUse(body.Arg<string>("code"), body.Arg<int>("userId"), SchoolId);

        public Task<IEnumerable<Subject>> Update([FromBody] JObject body) => SubjectData.UpdateSubjects(body.Arg<Subject[]>("subjects"), SchoolId, RequestorId);
    }
}
