/*
 * Maintains the school's organisation units through OrganisationUnitData. Batch add and update
 * read "organisationUnits", deletes remove one unit at a time, and Types lists the unit type
 * names.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Services
{
    public class OrganisationUnitsController : ServiceController
    {
        public Task<IEnumerable<OrganisationUnit>> Add([FromBody] JObject body) =>
            OrganisationUnitData.AddOrganisationUnit(body.Arg<OrganisationUnit[]>("organisationUnits"), SchoolId, RequestorId);

        /// <summary>
        /// The single "organisationUnitId" is wrapped in a one-element array, so
        /// DeleteOrganisationUnit always receives exactly one id from this action.
        /// </summary>
        public Task Delete([FromBody] JObject body) => OrganisationUnitData.DeleteOrganisationUnit([body.Arg<int>("organisationUnitId")], SchoolId, RequestorId);

        public Task<IEnumerable<OrganisationUnit>> List() => OrganisationUnitData.ListOrganisationUnit(SchoolId, RequestorId);

        /// <summary>The names of the unit types (the model's enum).</summary>
        public IEnumerable<string> Types() => Enum.GetNames<OrganisationUnitType>();

        public Task<IEnumerable<OrganisationUnit>> Update([FromBody] JObject body) =>
            OrganisationUnitData.UpdateOrganisationUnit(body.Arg<OrganisationUnit[]>("organisationUnits"), SchoolId, RequestorId);
    }
}
