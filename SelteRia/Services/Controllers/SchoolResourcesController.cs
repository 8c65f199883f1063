/*
 * Forwards school resource actions to SchoolData, reading a resource id, a resource name or an
 * array of resources from the body. Lookups by name are scoped by SchoolId and lookups by id are
 * not. Each lookup has a plain and a Details variant, served by separate SchoolData methods.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class SchoolResourcesController : ServiceController
    {
        public Task<IEnumerable<TDS_SchoolResource>> Add([FromBody] JObject body) => SchoolData.AddSchoolResource(body.Arg<TDS_SchoolResource[]>("resources"), SchoolId, RequestorId);

        /// <summary>
        /// AddNew takes no body. SchoolData builds the resource from SchoolId and RequestorId
        /// alone, through an overload of the method that Add calls with an array.
        /// </summary>
        public Task<TDS_SchoolResource> AddNew() => SchoolData.AddSchoolResource(SchoolId, RequestorId);

        public Task Delete([FromBody] JObject body) => SchoolData.DeleteSchoolResource(body.Arg<int>("resourceId"), RequestorId);

        public Task<TDS_SchoolResource> Find([FromBody] JObject body) => SchoolData.FindSchoolResource(body.Arg<string>("resourceName"), SchoolId, RequestorId);

        public Task<TDS_SchoolResource> FindDetails([FromBody] JObject body) => SchoolData.FindSchoolResourceDetails(body.Arg<string>("resourceName"), SchoolId, RequestorId);

        public Task<TDS_SchoolResource> Get([FromBody] JObject body) => SchoolData.GetSchoolResource(body.Arg<int>("resourceId"), RequestorId);

        public Task<TDS_SchoolResource> GetDetails([FromBody] JObject body) => SchoolData.GetSchoolResourceDetails(body.Arg<int>("resourceId"), RequestorId);

        /// <summary>
        /// The boolean selects the listing: List passes true and ListRecycled passes false to the
        /// same GetSchoolResourceList.
        /// </summary>
        public Task<IEnumerable<TDS_SchoolResource>> List() => SchoolData.GetSchoolResourceList(SchoolId, true, RequestorId);

        public Task<IEnumerable<TDS_SchoolResource>> ListRecycled() => SchoolData.GetSchoolResourceList(SchoolId, false, RequestorId);

        public Task Recycle([FromBody] JObject body) => SchoolData.RecycleSchoolResource(body.Arg<int>("resourceId"), RequestorId);

        public Task Restore([FromBody] JObject body) => SchoolData.RestoreSchoolResource(body.Arg<int>("resourceId"), RequestorId);

        public Task<IEnumerable<TDS_SchoolResource>> Update([FromBody] JObject body) => SchoolData.UpdateSchoolResource(body.Arg<TDS_SchoolResource[]>("resources"), RequestorId);
    }
}
