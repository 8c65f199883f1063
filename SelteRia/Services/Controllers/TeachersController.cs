/*
 * Forwards teacher operations to TeacherData for the caller's school, reading ids and records from
 * the JSON body with Arg and adding SchoolId and RequestorId from ServiceController.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class TeachersController : ServiceController
    {
        public Task<IEnumerable<Teacher>> Add([FromBody] JObject body) => TeacherData.AddTeachers(body.Arg<Teacher[]>("teachers"), SchoolId, RequestorId);

        public Task Archive([FromBody] JObject body) => TeacherData.ArchiveTeachers(body.Arg<int[]>("teacherIds"), SchoolId, RequestorId);

        public Task<IEnumerable<Teacher>> Archives() => TeacherData.GetTeacherArchives(SchoolId, RequestorId);

        public Task<int> Count() => TeacherData.GetTeacherCount(SchoolId, RequestorId);

        /// <summary>
        /// Delete, Archive, Recycle and Restore all read an int array under "teacherIds".
        /// </summary>
        public Task Delete([FromBody] JObject body) => TeacherData.Delete(body.Arg<int[]>("teacherIds"), SchoolId, RequestorId);

        /// <summary>
        /// Passes AuthenticationId and Logger as well and returns the NORLAVEX_ImportLog produced.
        /// </summary>
        public Task<NORLAVEX_ImportLog> ImportFromTDF([FromBody] JObject body) =>
            TeacherData.ImportFromTDF(SchoolId, body.Arg<int>("tdfId"), RequestorId, AuthenticationId, Logger);

        public Task<IEnumerable<Teacher>> List() => TeacherData.GetTeacherList(SchoolId, RequestorId);

        public Task Recycle([FromBody] JObject body) => TeacherData.RecycleTeachers(body.Arg<int[]>("teacherIds"), RequestorId);

        public Task Restore([FromBody] JObject body) => TeacherData.RestoreTeachers(body.Arg<int[]>("teacherIds"), RequestorId);

        /// <summary>
        /// Calls UserData, not TeacherData, with the "code" and "personId" keys and SchoolId.
        /// </summary>
        public Task<bool> TeacherCodeInUse([FromBody] JObject body) => UserData.TeacherCodeInUse(body.Arg<string>("code"), body.Arg<int>("personId"), SchoolId);
    }
}
