/*
 * Forwards student actions to StudentData, and the code check to UserData. Archive and Delete pass
 * SchoolId with the student ids, while Recycle and Restore pass only the ids and RequestorId.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class StudentsController : ServiceController
    {
        public Task<IEnumerable<Student>> Add([FromBody] JObject body) => StudentData.AddStudents(body.Arg<Student[]>("students"), SchoolId, RequestorId);

        public Task Archive([FromBody] JObject body) => StudentData.ArchiveStudents(body.Arg<int[]>("studentIds"), SchoolId, RequestorId);

        public Task<IEnumerable<Student>> Archives() => StudentData.GetStudentArchives(SchoolId, RequestorId);

        /// <summary>
        /// Count is read through a new StudentData instance rather than by a static call like the
        /// other actions.
        /// </summary>
        public Task<int> Count() => new StudentData().GetStudentsCount(SchoolId, RequestorId);

        public Task Delete([FromBody] JObject body) => StudentData.DeleteStudents(body.Arg<int[]>("studentIds"), SchoolId, RequestorId);

        /// <summary>
        /// The SOF and TDF imports share one shape: SchoolId, the file id from the body,
        /// RequestorId, AuthenticationId and Logger. Both return a NORLAVEX_ImportLog.
        /// </summary>
        public Task<NORLAVEX_ImportLog> ImportFromSOF([FromBody] JObject body) =>
            StudentData.ImportFromSOF(SchoolId, body.Arg<int>("sofId"), RequestorId, AuthenticationId, Logger);

        public Task<NORLAVEX_ImportLog> ImportFromTDF([FromBody] JObject body) =>
            StudentData.ImportFromTDF(SchoolId, body.Arg<int>("tdfId"), RequestorId, AuthenticationId, Logger);

        public Task<IEnumerable<Student>> List() => StudentData.GetStudentList(SchoolId, RequestorId);

        public Task Recycle([FromBody] JObject body) => StudentData.RecycleStudents(body.Arg<int[]>("studentIds"), RequestorId);

        public Task Restore([FromBody] JObject body) => StudentData.RestoreStudents(body.Arg<int[]>("studentIds"), RequestorId);

        /// <summary>
        /// Passes "code", "personId" and SchoolId to UserData, with no RequestorId.
        /// </summary>
        public Task<bool> StudentCodeInUse([FromBody] JObject body) => UserData.StudentCodeInUse(body.Arg<string>("code"), body.Arg<int>("personId"), SchoolId);

        /// <summary>
        /// Update goes through AddOrUpdateStudents, with SchoolId and RequestorId before the
        /// students and false as the final flag.
        /// </summary>
        public Task<IEnumerable<Student>> Update([FromBody] JObject body) => StudentData.AddOrUpdateStudents(SchoolId, RequestorId, body.Arg<Student[]>("students"), false);
    }
}
