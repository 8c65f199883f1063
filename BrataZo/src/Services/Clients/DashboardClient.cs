// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Exposes the Dashboard operations as one-line wrappers around Call. The string "Dashboard"
    /// given to the base constructor is the only value in this class that ties these methods to the
    /// dashboard.
    /// </summary>
    public class DashboardClient : ServiceClientBase
    {
        public DashboardClient() : base("Dashboard") { }

        /// <summary>
        /// Operations without parameters pass null rather than an empty anonymous object, so Call
        /// gets no argument object at all.
        /// </summary>
        public Task<ICollection<MP_GetActivityResult>> Dashboard_ActivitiesAsync() => Call<ICollection<MP_GetActivityResult>>(null);
        public Task<Dashboard> Dashboard_AddAsync(Dashboard dashboard) => Call<Dashboard>(new { dashboard });
        public Task<ICollection<MP_GetContactResult>> Dashboard_ContactsAsync() => Call<ICollection<MP_GetContactResult>>(null);
        public Task Dashboard_DeleteAsync() => Call(null);
        public Task<Dashboard> Dashboard_GetAsync() => Call<Dashboard>(null);
        public Task<Dashboard> Dashboard_UpdateAsync(Dashboard dashboard) => Call<Dashboard>(new { dashboard });
    }
}
