// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Add and Update take and return campus collections, while Delete removes a single campus by
    /// an int id rather than an id sequence.
    /// </summary>
    public class CampusesClient : ServiceClientBase
    {
        public CampusesClient() : base("Campuses") { }

        public Task<ICollection<Campus>> Campuses_AddAsync(IEnumerable<Campus> campuses) => Call<ICollection<Campus>>(new { campuses });
        public Task Campuses_DeleteAsync(int id) => Call(new { id });
        public Task<ICollection<Campus>> Campuses_ListAsync() => Call<ICollection<Campus>>(null);
        public Task<ICollection<Campus>> Campuses_UpdateAsync(IEnumerable<Campus> campuses) => Call<ICollection<Campus>>(new { campuses });
    }
}
