// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Units are added and updated in batches, deleted one at a time by int id, and listed with no
    /// filter.
    /// </summary>
    public class OrganisationUnitsClient : ServiceClientBase
    {
        public OrganisationUnitsClient() : base("OrganisationUnits") { }

        public Task<ICollection<OrganisationUnit>> OrganisationUnits_AddAsync(IEnumerable<OrganisationUnit> organisationUnits) => Call<ICollection<OrganisationUnit>>(new { organisationUnits });
        public Task OrganisationUnits_DeleteAsync(int organisationUnitId) => Call(new { organisationUnitId });
        public Task<ICollection<OrganisationUnit>> OrganisationUnits_ListAsync() => Call<ICollection<OrganisationUnit>>(null);
        /// <summary>
        /// Types passes null and returns a collection of strings rather than OrganisationUnit
        /// entities.
        /// </summary>
        public Task<ICollection<string>> OrganisationUnits_TypesAsync() => Call<ICollection<string>>(null);
        public Task<ICollection<OrganisationUnit>> OrganisationUnits_UpdateAsync(IEnumerable<OrganisationUnit> organisationUnits) => Call<ICollection<OrganisationUnit>>(new { organisationUnits });
    }
}
