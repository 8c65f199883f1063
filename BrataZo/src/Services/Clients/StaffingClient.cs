// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// The class, constraint, faculty, file, subject, teacher and year-level families share one
    /// shape; ids are int except the year-level delete, recycle and restore, which take long.
    /// </summary>
    public class StaffingClient : ServiceClientBase
    {
        /// <summary>
        /// Every staffing call shares this base name.
        /// </summary>
        public StaffingClient() : base("Staffing") { }

        /// <summary>
        /// Sends the parent fileId with the class items.
        /// </summary>
        public Task<ICollection<ST_Class>> Staffing_Class_AddAsync(int fileId, IEnumerable<ST_Class> items) => Call<ICollection<ST_Class>>(new { fileId, items });
        /// <summary>
        /// Counts are scoped by fileId.
        /// </summary>
        public Task<int> Staffing_Class_CountAsync(int fileId) => Call<int>(new { fileId });
        /// <summary>
        /// Staffing ids are int, unlike the long ids in the preferences client's group and rule
        /// calls.
        /// </summary>
        public Task Staffing_Class_DeleteAsync(int id) => Call(new { id });
        /// <summary>
        /// Get keys on itemId while delete keys on id.
        /// </summary>
        public Task<ST_Class> Staffing_Class_GetAsync(int itemId) => Call<ST_Class>(new { itemId });
        public Task<ICollection<ST_Class>> Staffing_Class_ListAsync(int fileId) => Call<ICollection<ST_Class>>(new { fileId });
        /// <summary>
        /// Only a code is sent, with no fileId.
        /// </summary>
        public Task<ST_Class> Staffing_Class_NewAsync(string code) => Call<ST_Class>(new { code });
        public Task Staffing_Class_RecycleAsync(int id) => Call(new { id });
        public Task Staffing_Class_RestoreAsync(int id) => Call(new { id });
        /// <summary>
        /// Items only; no fileId is sent.
        /// </summary>
        public Task<ICollection<ST_Class>> Staffing_Class_UpdateAsync(IEnumerable<ST_Class> items) => Call<ICollection<ST_Class>>(new { items });
        /// <summary>
        /// Same fileId-plus-items shape as the class add.
        /// </summary>
        public Task<ICollection<ST_Constraint>> Staffing_Constraint_AddAsync(int fileId, IEnumerable<ST_Constraint> items) => Call<ICollection<ST_Constraint>>(new { fileId, items });
        public Task<int> Staffing_Constraint_CountAsync(int fileId) => Call<int>(new { fileId });
        public Task Staffing_Constraint_DeleteAsync(int id) => Call(new { id });
        /// <summary>
        /// Members go in the order type then fileId; the list-for-type call below sends them as
        /// fileId then type.
        /// </summary>
        public Task Staffing_Constraint_DeleteForTypeAsync(ConstriantType type, int fileId) => Call(new { type, fileId });
        /// <summary>
        /// Keyed on an int itemId.
        /// </summary>
        public Task<ST_Constraint> Staffing_Constraint_GetAsync(int itemId) => Call<ST_Constraint>(new { itemId });
        /// <summary>
        /// fileId and currentFileId are both int, so swapping them compiles silently; the caller
        /// must keep them in this order.
        /// </summary>
        public Task<int> Staffing_Constraint_ImportAsync(int fileId, int currentFileId, ConstriantType type) => Call<int>(new { fileId, currentFileId, type });
        public Task<ICollection<ST_Constraint>> Staffing_Constraint_ListAsync(int fileId) => Call<ICollection<ST_Constraint>>(new { fileId });
        /// <summary>
        /// Constraints are created from a name, not a code.
        /// </summary>
        public Task<ST_Constraint> Staffing_Constraint_NewAsync(string name) => Call<ST_Constraint>(new { name });
        /// <summary>
        /// Returns a ConstraintClass, not an ST_Constraint.
        /// </summary>
        public Task<ConstraintClass> Staffing_Constraint_NewClassAsync(string code) => Call<ConstraintClass>(new { code });
        /// <summary>
        /// The only call here that sends a double, passed as member split.
        /// </summary>
        public Task<ConstraintSplit> Staffing_Constraint_NewSplitAsync(double split) => Call<ConstraintSplit>(new { split });
        public Task Staffing_Constraint_RecycleAsync(int id) => Call(new { id });
        /// <summary>
        /// Keyed on an int id, like recycle and delete.
        /// </summary>
        public Task Staffing_Constraint_RestoreAsync(int id) => Call(new { id });
        /// <summary>
        /// Items only, with no fileId.
        /// </summary>
        public Task<ICollection<ST_Constraint>> Staffing_Constraint_UpdateAsync(IEnumerable<ST_Constraint> items) => Call<ICollection<ST_Constraint>>(new { items });
        /// <summary>
        /// Sends fileId only and returns no result.
        /// </summary>
        public Task Staffing_ConvertST_ConstraintAsync(int fileId) => Call(new { fileId });
        /// <summary>
        /// Faculty follows the same fileId-plus-items add.
        /// </summary>
        public Task<ICollection<ST_Faculty>> Staffing_Faculty_AddAsync(int fileId, IEnumerable<ST_Faculty> items) => Call<ICollection<ST_Faculty>>(new { fileId, items });
        public Task<int> Staffing_Faculty_CountAsync(int fileId) => Call<int>(new { fileId });
        public Task Staffing_Faculty_DeleteAsync(int id) => Call(new { id });
        /// <summary>
        /// Keyed on an int itemId.
        /// </summary>
        public Task<ST_Faculty> Staffing_Faculty_GetAsync(int itemId) => Call<ST_Faculty>(new { itemId });
        public Task<ICollection<ST_Faculty>> Staffing_Faculty_ListAsync(int fileId) => Call<ICollection<ST_Faculty>>(new { fileId });
        /// <summary>
        /// Only a code is sent.
        /// </summary>
        public Task<ST_Faculty> Staffing_Faculty_NewAsync(string code) => Call<ST_Faculty>(new { code });
        public Task Staffing_Faculty_RecycleAsync(int id) => Call(new { id });
        public Task Staffing_Faculty_RestoreAsync(int id) => Call(new { id });
        /// <summary>
        /// Items only, with no fileId.
        /// </summary>
        public Task<ICollection<ST_Faculty>> Staffing_Faculty_UpdateAsync(IEnumerable<ST_Faculty> items) => Call<ICollection<ST_Faculty>>(new { items });
        /// <summary>
        /// Files take no parent id, only items.
        /// </summary>
        public Task<ICollection<ST_File>> Staffing_File_AddAsync(IEnumerable<ST_File> items) => Call<ICollection<ST_File>>(new { items });
        /// <summary>
        /// Returns an ST_Bundle for one fileId.
        /// </summary>
        public Task<ST_Bundle> Staffing_File_BundleAsync(int fileId) => Call<ST_Bundle>(new { fileId });
        /// <summary>
        /// Sends fileId with a name and reads back an int.
        /// </summary>
        public Task<int> Staffing_File_CopyAsync(int fileId, string name) => Call<int>(new { fileId, name });
        /// <summary>
        /// Passes null; the file count has no scope argument.
        /// </summary>
        public Task<int> Staffing_File_CountAsync() => Call<int>(null);
        public Task Staffing_File_DeleteAsync(int id) => Call(new { id });
        /// <summary>
        /// Sends fileId only, as does the Xls export, and returns a string.
        /// </summary>
        public Task<string> Staffing_File_ExportJsonAsync(int fileId) => Call<string>(new { fileId });
        /// <summary>
        /// Adds sofId next to fileId; both are int, so order matters.
        /// </summary>
        public Task<string> Staffing_File_ExportSOAsync(int fileId, int sofId) => Call<string>(new { fileId, sofId });
        /// <summary>
        /// Adds tdfId next to fileId; both are int, so the same ordering care applies.
        /// </summary>
        public Task<string> Staffing_File_ExportTDAsync(int fileId, int tdfId) => Call<string>(new { fileId, tdfId });
        /// <summary>
        /// Same fileId-only payload as the JSON export.
        /// </summary>
        public Task<string> Staffing_File_ExportXlsAsync(int fileId) => Call<string>(new { fileId });
        /// <summary>
        /// Keyed on an int itemId.
        /// </summary>
        public Task<ST_File> Staffing_File_GetAsync(int itemId) => Call<ST_File>(new { itemId });
        /// <summary>
        /// The three imports send identical fileId-plus-options payloads and differ only in the
        /// method called.
        /// </summary>
        public Task<ST_ImportLog> Staffing_File_ImportSOFAsync(int fileId, ST_ImportOptions options) => Call<ST_ImportLog>(new { fileId, options });
        /// <summary>
        /// Same payload shape as the SOF import.
        /// </summary>
        public Task<ST_ImportLog> Staffing_File_ImportSTAsync(int fileId, ST_ImportOptions options) => Call<ST_ImportLog>(new { fileId, options });
        /// <summary>
        /// Same payload shape as the other two imports.
        /// </summary>
        public Task<ST_ImportLog> Staffing_File_ImportTDFAsync(int fileId, ST_ImportOptions options) => Call<ST_ImportLog>(new { fileId, options });
        public Task<ICollection<ST_File>> Staffing_File_ListAsync() => Call<ICollection<ST_File>>(null);
        /// <summary>
        /// Only a code is sent.
        /// </summary>
        public Task<ST_File> Staffing_File_NewAsync(string code) => Call<ST_File>(new { code });
        public Task Staffing_File_RecycleAsync(int id) => Call(new { id });
        /// <summary>
        /// Sends fileId and returns no result.
        /// </summary>
        public Task Staffing_File_ResetGeneratedAsync(int fileId) => Call(new { fileId });
        public Task Staffing_File_RestoreAsync(int id) => Call(new { id });
        /// <summary>
        /// Items only.
        /// </summary>
        public Task<ICollection<ST_File>> Staffing_File_UpdateAsync(IEnumerable<ST_File> items) => Call<ICollection<ST_File>>(new { items });
        /// <summary>
        /// Member order is fileId then type, the reverse of the delete-for-type call.
        /// </summary>
        public Task<ICollection<ST_Constraint>> Staffing_GetST_Constraint_ListForTypeAsync(int fileId, ConstriantType type) => Call<ICollection<ST_Constraint>>(new { fileId, type });
        /// <summary>
        /// Same items-only payload shape as the plain subject update below; only the method called
        /// differs.
        /// </summary>
        public Task<ICollection<ST_Subject>> Staffing_SubjectOrder_UpdateAsync(IEnumerable<ST_Subject> items) => Call<ICollection<ST_Subject>>(new { items });
        /// <summary>
        /// Sends the parent fileId with the subject items.
        /// </summary>
        public Task<ICollection<ST_Subject>> Staffing_Subject_AddAsync(int fileId, IEnumerable<ST_Subject> items) => Call<ICollection<ST_Subject>>(new { fileId, items });
        public Task<int> Staffing_Subject_CountAsync(int fileId) => Call<int>(new { fileId });
        /// <summary>
        /// Keyed on an int id.
        /// </summary>
        public Task Staffing_Subject_DeleteAsync(int id) => Call(new { id });
        /// <summary>
        /// Keyed on an int itemId.
        /// </summary>
        public Task<ST_Subject> Staffing_Subject_GetAsync(int itemId) => Call<ST_Subject>(new { itemId });
        public Task<ICollection<ST_Subject>> Staffing_Subject_ListAsync(int fileId) => Call<ICollection<ST_Subject>>(new { fileId });
        /// <summary>
        /// Only a code is sent.
        /// </summary>
        public Task<ST_Subject> Staffing_Subject_NewAsync(string code) => Call<ST_Subject>(new { code });
        /// <summary>
        /// Returns an ST_SubjectFaculty rather than an ST_Subject.
        /// </summary>
        public Task<ST_SubjectFaculty> Staffing_Subject_NewFacultyAsync(string code) => Call<ST_SubjectFaculty>(new { code });
        public Task Staffing_Subject_RecycleAsync(int id) => Call(new { id });
        public Task Staffing_Subject_RestoreAsync(int id) => Call(new { id });
        /// <summary>
        /// Items only, with no fileId.
        /// </summary>
        public Task<ICollection<ST_Subject>> Staffing_Subject_UpdateAsync(IEnumerable<ST_Subject> items) => Call<ICollection<ST_Subject>>(new { items });
        /// <summary>
        /// Same items-only shape as the teacher update; only the method called differs.
        /// </summary>
        public Task<ICollection<ST_Teacher>> Staffing_TeacherOrder_UpdateAsync(IEnumerable<ST_Teacher> items) => Call<ICollection<ST_Teacher>>(new { items });
        /// <summary>
        /// Sends the parent fileId with the teacher items.
        /// </summary>
        public Task<ICollection<ST_Teacher>> Staffing_Teacher_AddAsync(int fileId, IEnumerable<ST_Teacher> items) => Call<ICollection<ST_Teacher>>(new { fileId, items });
        public Task<int> Staffing_Teacher_CountAsync(int fileId) => Call<int>(new { fileId });
        public Task Staffing_Teacher_DeleteAsync(int id) => Call(new { id });
        /// <summary>
        /// Keyed on an int itemId.
        /// </summary>
        public Task<ST_Teacher> Staffing_Teacher_GetAsync(int itemId) => Call<ST_Teacher>(new { itemId });
        public Task<ICollection<ST_Teacher>> Staffing_Teacher_ListAsync(int fileId) => Call<ICollection<ST_Teacher>>(new { fileId });
        /// <summary>
        /// Only a code is sent.
        /// </summary>
        public Task<ST_Teacher> Staffing_Teacher_NewAsync(string code) => Call<ST_Teacher>(new { code });
        /// <summary>
        /// Returns an ST_TeacherFaculty.
        /// </summary>
        public Task<ST_TeacherFaculty> Staffing_Teacher_NewFacultyAsync(string code) => Call<ST_TeacherFaculty>(new { code });
        public Task Staffing_Teacher_RecycleAsync(int id) => Call(new { id });
        /// <summary>
        /// Sends fileId together with the teachers and returns no result.
        /// </summary>
        public Task Staffing_Teacher_RemoveAllStaffingAsync(int fileId, IEnumerable<ST_Teacher> items) => Call(new { fileId, items });
        public Task Staffing_Teacher_RestoreAsync(int id) => Call(new { id });
        /// <summary>
        /// Items only, with no fileId.
        /// </summary>
        public Task<ICollection<ST_Teacher>> Staffing_Teacher_UpdateAsync(IEnumerable<ST_Teacher> items) => Call<ICollection<ST_Teacher>>(new { items });
        /// <summary>
        /// Sends the parent fileId with the year-level items.
        /// </summary>
        public Task<ICollection<ST_YearLevel>> Staffing_YearLevel_AddAsync(int fileId, IEnumerable<ST_YearLevel> items) => Call<ICollection<ST_YearLevel>>(new { fileId, items });
        public Task<int> Staffing_YearLevel_CountAsync(int fileId) => Call<int>(new { fileId });
        /// <summary>
        /// Year-level delete, recycle and restore take a long id while the get takes an int itemId;
        /// an id such as 3,000,000,000 fits here but cannot reach the get without a narrowing cast,
        /// and would not fit there.
        /// </summary>
        public Task Staffing_YearLevel_DeleteAsync(long id) => Call(new { id });
        /// <summary>
        /// Keyed on an int itemId.
        /// </summary>
        public Task<ST_YearLevel> Staffing_YearLevel_GetAsync(int itemId) => Call<ST_YearLevel>(new { itemId });
        public Task<ICollection<ST_YearLevel>> Staffing_YearLevel_ListAsync(int fileId) => Call<ICollection<ST_YearLevel>>(new { fileId });
        /// <summary>
        /// Only a code is sent.
        /// </summary>
        public Task<ST_YearLevel> Staffing_YearLevel_NewAsync(string code) => Call<ST_YearLevel>(new { code });
        /// <summary>
        /// long id, matching delete and restore.
        /// </summary>
        public Task Staffing_YearLevel_RecycleAsync(long id) => Call(new { id });
        public Task Staffing_YearLevel_RestoreAsync(long id) => Call(new { id });
        /// <summary>
        /// Items only, with no fileId.
        /// </summary>
        public Task<ICollection<ST_YearLevel>> Staffing_YearLevel_UpdateAsync(IEnumerable<ST_YearLevel> items) => Call<ICollection<ST_YearLevel>>(new { items });
    }
}
