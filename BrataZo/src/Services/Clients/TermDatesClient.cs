// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Add and Update take batches and return the collection Call yields. List passes null, and
    /// Delete removes a single entry by int id.
    /// </summary>
    public class TermDatesClient : ServiceClientBase
    {
        public TermDatesClient() : base("TermDates") { }

        public Task<ICollection<TermDates>> TermDates_AddAsync(IEnumerable<TermDates> termDates) => Call<ICollection<TermDates>>(new { termDates });
        public Task TermDates_DeleteAsync(int id) => Call(new { id });
        public Task<ICollection<TermDates>> TermDates_ListAsync() => Call<ICollection<TermDates>>(null);
        public Task<ICollection<TermDates>> TermDates_UpdateAsync(IEnumerable<TermDates> termDates) => Call<ICollection<TermDates>>(new { termDates });
    }
}
