// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Same shape as the student client, but the only import source is a TDF id; there is no import
    /// from SOF.
    /// </summary>
    public class TeachersClient : ServiceClientBase
    {
        public TeachersClient() : base("Teachers") { }

        public Task<ICollection<Teacher>> Teachers_AddAsync(IEnumerable<Teacher> teachers) => Call<ICollection<Teacher>>(new { teachers });
        public Task Teachers_ArchiveAsync(IEnumerable<int> teacherIds) => Call(new { teacherIds });
        public Task<ICollection<Teacher>> Teachers_ArchivesAsync() => Call<ICollection<Teacher>>(null);
        public Task<int> Teachers_CountAsync() => Call<int>(null);
        /// <summary>
        /// Delete, like Archive, Recycle and Restore, takes int ids under the property teacherIds.
        /// </summary>
        public Task Teachers_DeleteAsync(IEnumerable<int> teacherIds) => Call(new { teacherIds });
        public Task<TDS_ImportLog> Teachers_ImportFromTDFAsync(int tdfId) => Call<TDS_ImportLog>(new { tdfId });
        public Task<ICollection<Teacher>> Teachers_ListAsync() => Call<ICollection<Teacher>>(null);
        public Task Teachers_RecycleAsync(IEnumerable<int> teacherIds) => Call(new { teacherIds });
        public Task Teachers_RestoreAsync(IEnumerable<int> teacherIds) => Call(new { teacherIds });
        /// <summary>
        /// Sends personId then code, in the same order as the student code check.
        /// </summary>
        public Task<bool> Teachers_TeacherCodeInUseAsync(int personId, string code) => Call<bool>(new { personId, code });
        public Task<ICollection<Teacher>> Teachers_UpdateAsync(IEnumerable<Teacher> teachers) => Call<ICollection<Teacher>>(new { teachers });
    }
}
