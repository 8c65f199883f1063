// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Apart from the file-level operations, every method is scoped to one file by fileId.
    /// Constraints, lines, links, options, subjects and views each repeat the same Add, Count,
    /// Delete, List and Update set, differing only in the element type.
    /// </summary>
    public class StudentsOptionsClient : ServiceClientBase
    {
        /// <summary>
        /// Only the name "StudentsOptions" reaches the base; the class keeps no state of its own.
        /// </summary>
        public StudentsOptionsClient() : base("StudentsOptions") { }

        /// <summary>
        /// Add and Update send the whole batch together with fileId in one object and return the
        /// collection Call yields. Callers should take that collection rather than the sequence
        /// they passed in. The sequence is held by reference, not copied, so a lazy query is
        /// enumerated whenever Call reads it.
        /// </summary>
        public Task<ICollection<SO_Constraint>> StudentsOptions_ConstraintAddAsync(int fileId, IEnumerable<SO_Constraint> items) => Call<ICollection<SO_Constraint>>(new { fileId, items });
        public Task<int> StudentsOptions_ConstraintCountAsync(int fileId) => Call<int>(new { fileId });
        /// <summary>
        /// Element deletes take long ids, while file-level operations take int ids.
        /// IEnumerable&lt;int&gt; does not convert to IEnumerable&lt;long&gt; because covariance
        /// does not apply to value types, so callers holding int ids must project them first.
        /// </summary>
        public Task StudentsOptions_ConstraintDeleteAsync(int fileId, IEnumerable<long> itemIds) => Call(new { fileId, itemIds });
        public Task<ICollection<SO_Constraint>> StudentsOptions_ConstraintListAsync(int fileId) => Call<ICollection<SO_Constraint>>(new { fileId });
        public Task<ICollection<SO_Constraint>> StudentsOptions_ConstraintUpdateAsync(int fileId, IEnumerable<SO_Constraint> items) => Call<ICollection<SO_Constraint>>(new { fileId, items });
        /// <summary>
        /// File-level Add and Update carry no fileId, because the items are the files themselves.
        /// </summary>
        public Task<ICollection<SO_File>> StudentsOptions_File_AddAsync(IEnumerable<SO_File> items) => Call<ICollection<SO_File>>(new { items });
        /// <summary>
        /// Passing null rather than an empty anonymous object means Call receives no argument
        /// object at all.
        /// </summary>
        public Task<int> StudentsOptions_File_CountAsync() => Call<int>(null);
        /// <summary>
        /// Delete, Recycle and Restore for a file send a single int named id, whereas Get sends
        /// itemId. The property names follow these parameter names exactly.
        /// </summary>
        public Task StudentsOptions_File_DeleteAsync(int id) => Call(new { id });
        public Task<SO_File> StudentsOptions_File_GetAsync(int itemId) => Call<SO_File>(new { itemId });
        /// <summary>
        /// The lookup by sofId returns one SO_File, while the lookup by ttfId returns a collection
        /// and so can yield several files.
        /// </summary>
        public Task<SO_File> StudentsOptions_File_GetBySOFAsync(int sofId) => Call<SO_File>(new { sofId });
        public Task<ICollection<SO_File>> StudentsOptions_File_GetByTT_FileAsync(int ttfId) => Call<ICollection<SO_File>>(new { ttfId });
        /// <summary>
        /// Both ids are int and are sent as soFileId and ttfId, so a call site that swaps the two
        /// arguments still compiles.
        /// </summary>
        public Task StudentsOptions_File_Link_SOTTFileAsync(int soFileId, int ttfId) => Call(new { soFileId, ttfId });
        public Task<ICollection<SO_File>> StudentsOptions_File_ListAsync() => Call<ICollection<SO_File>>(null);
        public Task StudentsOptions_File_RecycleAsync(int id) => Call(new { id });
        public Task StudentsOptions_File_RestoreAsync(int id) => Call(new { id });
        public Task<ICollection<SO_File>> StudentsOptions_File_UpdateAsync(IEnumerable<SO_File> items) => Call<ICollection<SO_File>>(new { items });
        public Task<ICollection<SO_Line>> StudentsOptions_LineAddAsync(int fileId, IEnumerable<SO_Line> items) => Call<ICollection<SO_Line>>(new { fileId, items });
        public Task<int> StudentsOptions_LineCountAsync(int fileId) => Call<int>(new { fileId });
        public Task StudentsOptions_LineDeleteAsync(int fileId, IEnumerable<long> itemIds) => Call(new { fileId, itemIds });
        public Task<ICollection<SO_Line>> StudentsOptions_LineListAsync(int fileId) => Call<ICollection<SO_Line>>(new { fileId });
        public Task<ICollection<SO_Line>> StudentsOptions_LineUpdateAsync(int fileId, IEnumerable<SO_Line> items) => Call<ICollection<SO_Line>>(new { fileId, items });
        public Task<ICollection<SO_Link>> StudentsOptions_LinkAddAsync(int fileId, IEnumerable<SO_Link> items) => Call<ICollection<SO_Link>>(new { fileId, items });
        public Task<int> StudentsOptions_LinkCountAsync(int fileId) => Call<int>(new { fileId });
        public Task StudentsOptions_LinkDeleteAsync(int fileId, IEnumerable<long> itemIds) => Call(new { fileId, itemIds });
        public Task<ICollection<SO_Link>> StudentsOptions_LinkListAsync(int fileId) => Call<ICollection<SO_Link>>(new { fileId });
        public Task<ICollection<SO_Link>> StudentsOptions_LinkUpdateAsync(int fileId, IEnumerable<SO_Link> items) => Call<ICollection<SO_Link>>(new { fileId, items });
        public Task<ICollection<SO_Option>> StudentsOptions_OptionAddAsync(int fileId, IEnumerable<SO_Option> items) => Call<ICollection<SO_Option>>(new { fileId, items });
        public Task<int> StudentsOptions_OptionCountAsync(int fileId) => Call<int>(new { fileId });
        public Task StudentsOptions_OptionDeleteAsync(int fileId, IEnumerable<long> itemIds) => Call(new { fileId, itemIds });
        public Task<ICollection<SO_Option>> StudentsOptions_OptionListAsync(int fileId) => Call<ICollection<SO_Option>>(new { fileId });
        public Task<ICollection<SO_Option>> StudentsOptions_OptionUpdateAsync(int fileId, IEnumerable<SO_Option> items) => Call<ICollection<SO_Option>>(new { fileId, items });
        /// <summary>
        /// No StudentAdd exists here. Students have Count, Delete, Import, List and Update, and
        /// Import takes int ids rather than SO_Student items.
        /// </summary>
        public Task<int> StudentsOptions_StudentCountAsync(int fileId) => Call<int>(new { fileId });
        public Task StudentsOptions_StudentDeleteAsync(int fileId, IEnumerable<long> itemIds) => Call(new { fileId, itemIds });
        /// <summary>
        /// Import takes int ids, unlike the long ids the student delete takes. It returns the whole
        /// SO_File rather than the imported students.
        /// </summary>
        public Task<SO_File> StudentsOptions_StudentImportAsync(int fileId, IEnumerable<int> itemIds) => Call<SO_File>(new { fileId, itemIds });
        public Task<ICollection<SO_Student>> StudentsOptions_StudentListAsync(int fileId) => Call<ICollection<SO_Student>>(new { fileId });
        public Task<ICollection<SO_Student>> StudentsOptions_StudentUpdateAsync(int fileId, IEnumerable<SO_Student> items) => Call<ICollection<SO_Student>>(new { fileId, items });
        public Task<ICollection<SO_Subject>> StudentsOptions_SubjectAddAsync(int fileId, IEnumerable<SO_Subject> items) => Call<ICollection<SO_Subject>>(new { fileId, items });
        public Task<int> StudentsOptions_SubjectCountAsync(int fileId) => Call<int>(new { fileId });
        public Task StudentsOptions_SubjectDeleteAsync(int fileId, IEnumerable<long> itemIds) => Call(new { fileId, itemIds });
        /// <summary>
        /// Same shape as the student import: int ids go in, and the containing SO_File comes back.
        /// </summary>
        public Task<SO_File> StudentsOptions_SubjectImportAsync(int fileId, IEnumerable<int> itemIds) => Call<SO_File>(new { fileId, itemIds });
        public Task<ICollection<SO_Subject>> StudentsOptions_SubjectListAsync(int fileId) => Call<ICollection<SO_Subject>>(new { fileId });
        public Task<ICollection<SO_Subject>> StudentsOptions_SubjectUpdateAsync(int fileId, IEnumerable<SO_Subject> items) => Call<ICollection<SO_Subject>>(new { fileId, items });
        /// <summary>
        /// View operations repeat the fileId-scoped pattern. As with every element kind, Add and
        /// Update return typed collections, Count returns an int and Delete returns no result.
        /// </summary>
        public Task<ICollection<SO_View>> StudentsOptions_ViewAddAsync(int fileId, IEnumerable<SO_View> items) => Call<ICollection<SO_View>>(new { fileId, items });
        public Task<int> StudentsOptions_ViewCountAsync(int fileId) => Call<int>(new { fileId });
        public Task StudentsOptions_ViewDeleteAsync(int fileId, IEnumerable<long> itemIds) => Call(new { fileId, itemIds });
        public Task<ICollection<SO_View>> StudentsOptions_ViewListAsync(int fileId) => Call<ICollection<SO_View>>(new { fileId });
        public Task<ICollection<SO_View>> StudentsOptions_ViewUpdateAsync(int fileId, IEnumerable<SO_View> items) => Call<ICollection<SO_View>>(new { fileId, items });
    }
}
