// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Add and Update carry a sequence under the property name items. Archive and Delete take a
    /// sequence of int ids, so several faculties are handled in one call.
    /// </summary>
    public class FacultiesClient : ServiceClientBase
    {
        public FacultiesClient() : base("Faculties") { }

        public Task<ICollection<Faculty>> Faculties_AddAsync(IEnumerable<Faculty> items) => Call<ICollection<Faculty>>(new { items });
        public Task Faculties_ArchiveAsync(IEnumerable<int> ids) => Call(new { ids });
        public Task<ICollection<Faculty>> Faculties_ArchivesAsync() => Call<ICollection<Faculty>>(null);
        /// <summary>
        /// Count returns an int through its own Call, separate from ListAsync, so the two can be
        /// read at different moments.
        /// </summary>
        public Task<int> Faculties_CountAsync() => Call<int>(null);
        public Task Faculties_DeleteAsync(IEnumerable<int> ids) => Call(new { ids });
        /// <summary>
        /// ImportFromTDF sends only tdfId and returns an NORLAVEX_ImportLog rather than the
        /// faculties themselves.
        /// </summary>
        public Task<NORLAVEX_ImportLog> Faculties_ImportFromTDFAsync(int tdfId) => Call<NORLAVEX_ImportLog>(new { tdfId });
        public Task<ICollection<Faculty>> Faculties_ListAsync() => Call<ICollection<Faculty>>(null);
        public Task<ICollection<Faculty>> Faculties_UpdateAsync(IEnumerable<Faculty> items) => Call<ICollection<Faculty>>(new { items });
    }
}
