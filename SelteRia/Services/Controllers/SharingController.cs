/*
 * Forwards report share actions to ReportShareData, with shares identified by Guid. Count, List,
 * Get and GetData pass SchoolId, while Delete and Update pass only the id or the share, with
 * RequestorId.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Services
{
    /// <summary>
    /// The school's shared reports (001 SharingClient). A share is added from a package of its details and its data.
    /// </summary>
    public class SharingController : ServiceController
    {
        /// <summary>
        /// The details and the data are both read from the same "reportSharePackage" object, which
        /// is looked up twice. Newtonsoft reads the "data" byte array from a base64 string in the
        /// JSON.
        /// </summary>
        public Task<ReportShare> Add([FromBody] JObject body) => ReportShareData.Add(body.Arg<JObject>("reportSharePackage").Arg<ReportShare>("details"), body.Arg<JObject>("reportSharePackage").Arg<byte[]>("data"), SchoolId, RequestorId);
        public Task<int> Count() => ReportShareData.Count(SchoolId, RequestorId);
        public Task Delete([FromBody] JObject body) => ReportShareData.Delete(body.Arg<Guid>("id"), RequestorId);
        public Task<ReportShare> Get([FromBody] JObject body) => ReportShareData.Get(body.Arg<Guid>("id"), SchoolId, RequestorId);
        public Task<byte[]> GetData([FromBody] JObject body) => ReportShareData.GetData(body.Arg<Guid>("id"), SchoolId, RequestorId);
        public Task<IEnumerable<ReportShare>> List() => ReportShareData.List(SchoolId, RequestorId);
        public Task<ReportShare> Update([FromBody] JObject body) => ReportShareData.Update(body.Arg<ReportShare>("share"), RequestorId);
    }
}
