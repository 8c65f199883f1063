// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Same call shape as the student client, but it offers no Recycle or Restore; Archive,
    /// Archives and Delete are the only removal operations.
    /// </summary>
    public class SubjectsClient : ServiceClientBase
    {
        public SubjectsClient() : base("Subjects") { }

        /// <summary>
        /// Adds the batch in one call. A null subjects argument still yields an object whose single
        /// property is null.
        /// </summary>
        public Task<ICollection<Subject>> Subjects_AddAsync(IEnumerable<Subject> subjects) => Call<ICollection<Subject>>(new { subjects });
        public Task Subjects_ArchiveAsync(IEnumerable<int> subjectIds) => Call(new { subjectIds });
        public Task<ICollection<Subject>> Subjects_ArchivesAsync() => Call<ICollection<Subject>>(null);
        public Task<int> Subjects_CountAsync() => Call<int>(null);
        public Task Subjects_DeleteAsync(IEnumerable<int> subjectIds) => Call(new { subjectIds });
        public Task<TDS_ImportLog> Subjects_ImportFromSOFAsync(int sofId) => Call<TDS_ImportLog>(new { sofId });
        public Task<TDS_ImportLog> Subjects_ImportFromTDFAsync(int tdfId) => Call<TDS_ImportLog>(new { tdfId });
        public Task<ICollection<Subject>> Subjects_ListAsync() => Call<ICollection<Subject>>(null);
        /// <summary>
        /// This code check sends userId, not personId as the student and teacher checks do, so the
        /// property Call receives is named userId.
        /// </summary>
        public Task<bool> Subjects_SubjectCodeInUseAsync(int userId, string code) => Call<bool>(new { userId, code });
        public Task<ICollection<Subject>> Subjects_UpdateAsync(IEnumerable<Subject> subjects) => Call<ICollection<Subject>>(new { subjects });
    }
}
