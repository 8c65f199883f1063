// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Each method hands Call an anonymous object built from its own parameters and returns Call's
    /// task directly rather than awaiting it. No async state machine is created per call, so an
    /// exception Call throws before it returns a task reaches the caller at once.
    /// </summary>
    public class StudentsClient : ServiceClientBase
    {
        /// <summary>
        /// The class adds no fields; the base receives the fixed name "Students" and nothing else.
        /// </summary>
        public StudentsClient() : base("Students") { }

        /// <summary>
        /// The property name in new { students } comes from the parameter, so renaming the
        /// parameter renames the property Call receives. A null students still produces an object,
        /// holding a null property.
        /// </summary>
        public Task<ICollection<Student>> Students_AddAsync(IEnumerable<Student> students) => Call<ICollection<Student>>(new { students });
        public Task Students_ArchiveAsync(IEnumerable<int> studentIds) => Call(new { studentIds });
        public Task<ICollection<Student>> Students_ArchivesAsync() => Call<ICollection<Student>>(null);
        public Task<int> Students_CountAsync() => Call<int>(null);
        public Task Students_DeleteAsync(IEnumerable<int> studentIds) => Call(new { studentIds });
        public Task<TDS_ImportLog> Students_ImportFromSOFAsync(int sofId) => Call<TDS_ImportLog>(new { sofId });
        public Task<TDS_ImportLog> Students_ImportFromTDFAsync(int tdfId) => Call<TDS_ImportLog>(new { tdfId });
        public Task<ICollection<Student>> Students_ListAsync() => Call<ICollection<Student>>(null);
        public Task Students_RecycleAsync(IEnumerable<int> studentIds) => Call(new { studentIds });
        public Task Students_RestoreAsync(IEnumerable<int> studentIds) => Call(new { studentIds });
        /// <summary>
        /// The object carries personId first, then code, following the parameter order.
        /// </summary>
        public Task<bool> Students_StudentCodeInUseAsync(int personId, string code) => Call<bool>(new { personId, code });
        public Task<ICollection<Student>> Students_UpdateAsync(IEnumerable<Student> students) => Call<ICollection<Student>>(new { students });
    }
}
