/*
 * Adds, lists, updates and deletes the session school's campuses, passing the requester on.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Services
{
    public class CampusesController : ServiceController
    {
        public Task<IEnumerable<Campus>> Add([FromBody] JObject body) => CampusData.AddCampus(body.Arg<Campus[]>("campuses"), SchoolId, RequestorId);

        /// <summary>
        /// The single id is wrapped in a one-element collection because DeleteCampus takes many, so
        /// one call deletes one campus.
        /// </summary>
        public Task Delete([FromBody] JObject body) => CampusData.DeleteCampus([body.Arg<int>("id")], SchoolId, RequestorId);

        public Task<IEnumerable<Campus>> List() => CampusData.ListCampus(SchoolId, RequestorId);

        public Task<IEnumerable<Campus>> Update([FromBody] JObject body) => CampusData.UpdateCampus(body.Arg<Campus[]>("campuses"), SchoolId, RequestorId);
    }
}
