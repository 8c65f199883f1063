// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Archive and Delete take whole id sequences, so one call covers many areas; Add and Update
    /// return a collection of Area.
    /// </summary>
    public class AreasClient : ServiceClientBase
    {
        public AreasClient() : base("Areas") { }

        public Task<ICollection<Area>> Areas_AddAsync(IEnumerable<Area> areas) => Call<ICollection<Area>>(new { areas });
        public Task Areas_ArchiveAsync(IEnumerable<int> areaIds) => Call(new { areaIds });
        public Task<ICollection<Area>> Areas_ArchivesAsync() => Call<ICollection<Area>>(null);
        /// <summary>
        /// Sends areaId and code as separate properties and returns a bool.
        /// </summary>
        public Task<bool> Areas_AreaCodeInUseAsync(int areaId, string code) => Call<bool>(new { areaId, code });
        public Task<int> Areas_CountAsync() => Call<int>(null);
        public Task Areas_DeleteAsync(IEnumerable<int> areaIds) => Call(new { areaIds });
        /// <summary>
        /// tdfId is sent under exactly that name, and the result is a TDS_ImportLog.
        /// </summary>
        public Task<TDS_ImportLog> Areas_ImportFromTDFAsync(int tdfId) => Call<TDS_ImportLog>(new { tdfId });
        public Task<ICollection<Area>> Areas_ListAsync() => Call<ICollection<Area>>(null);
        public Task<ICollection<Area>> Areas_UpdateAsync(IEnumerable<Area> areas) => Call<ICollection<Area>>(new { areas });
    }
}
