// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Holds one group of operations per entity (Class, Constraint, Line, Student, Subject,
    /// Composite, StudentFile, TimetableFile), each named CourseManager_Entity_Action. The item
    /// groups repeat one shape: Add sends fileId with items, Update sends items alone, Count and
    /// List take fileId, Get takes an int itemId, and Delete, Recycle and Restore take a long id.
    /// </summary>
    public class CourseManagerClient : ServiceClientBase
    {
        public CourseManagerClient() : base("CourseManager") { }

        /// <summary>
        /// Add returns the items as a collection; Update, below, sends no fileId.
        /// </summary>
        public Task<ICollection<WP_Class>> CourseManager_Class_AddAsync(int fileId, IEnumerable<WP_Class> items) => Call<ICollection<WP_Class>>(new { fileId, items });
        public Task<int> CourseManager_Class_CountAsync(int fileId) => Call<int>(new { fileId });
        /// <summary>
        /// The per-item Delete, Recycle and Restore take a long id, while Get takes an int itemId,
        /// so ids above int.MaxValue fit only the former.
        /// </summary>
        public Task CourseManager_Class_DeleteAsync(long id) => Call(new { id });
        public Task<WP_Class> CourseManager_Class_GetAsync(int itemId) => Call<WP_Class>(new { itemId });
        public Task<ICollection<WP_Class>> CourseManager_Class_ListAsync(int fileId) => Call<ICollection<WP_Class>>(new { fileId });
        /// <summary>
        /// Sends the fileId and a code and returns one WP_Class; the Line group's New sends a name
        /// instead of a code.
        /// </summary>
        public Task<WP_Class> CourseManager_Class_NewAsync(int fileId, string code) => Call<WP_Class>(new { fileId, code });
        public Task CourseManager_Class_RecycleAsync(long id) => Call(new { id });
        public Task CourseManager_Class_RestoreAsync(long id) => Call(new { id });
        public Task<ICollection<WP_Class>> CourseManager_Class_UpdateAsync(IEnumerable<WP_Class> items) => Call<ICollection<WP_Class>>(new { items });
        /// <summary>
        /// Returns CM_CompositeDigest entries for one fileId, a separate type from the CM_Composite
        /// list below.
        /// </summary>
        public Task<ICollection<CM_CompositeDigest>> CourseManager_CompositeDigest_ListAsync(int fileId) => Call<ICollection<CM_CompositeDigest>>(new { fileId });
        /// <summary>
        /// Composite Add, Update and Delete send item collections and return a plain Task; Delete
        /// takes the items themselves rather than ids.
        /// </summary>
        public Task CourseManager_Composite_AddAsync(IEnumerable<CM_Composite> items) => Call(new { items });
        /// <summary>
        /// Unlike the other item counts, Composite_Count sends no fileId.
        /// </summary>
        public Task<int> CourseManager_Composite_CountAsync() => Call<int>(null);
        public Task CourseManager_Composite_DeleteAsync(IEnumerable<CM_Composite> items) => Call(new { items });
        public Task<ICollection<CM_Composite>> CourseManager_Composite_ListAsync(int fileId) => Call<ICollection<CM_Composite>>(new { fileId });
        public Task CourseManager_Composite_UpdateAsync(IEnumerable<CM_Composite> items) => Call(new { items });
        public Task<ICollection<WP_Constraint>> CourseManager_Constraint_AddAsync(int fileId, IEnumerable<WP_Constraint> items) => Call<ICollection<WP_Constraint>>(new { fileId, items });
        public Task<int> CourseManager_Constraint_CountAsync(int fileId) => Call<int>(new { fileId });
        public Task CourseManager_Constraint_DeleteAsync(long id) => Call(new { id });
        public Task<WP_Constraint> CourseManager_Constraint_GetAsync(int itemId) => Call<WP_Constraint>(new { itemId });
        public Task<ICollection<WP_Constraint>> CourseManager_Constraint_ListAsync(int fileId) => Call<ICollection<WP_Constraint>>(new { fileId });
        public Task<WP_Constraint> CourseManager_Constraint_NewAsync(int fileId, string code) => Call<WP_Constraint>(new { fileId, code });
        public Task CourseManager_Constraint_RecycleAsync(long id) => Call(new { id });
        public Task CourseManager_Constraint_RestoreAsync(long id) => Call(new { id });
        public Task<ICollection<WP_Constraint>> CourseManager_Constraint_UpdateAsync(IEnumerable<WP_Constraint> items) => Call<ICollection<WP_Constraint>>(new { items });
        /// <summary>
        /// receiptId and the HtmlPackage content are sent together, and no result value is
        /// returned.
        /// </summary>
        public Task CourseManager_EmailConfirmationsAsync(int receiptId, HtmlPackage content) => Call(new { receiptId, content });
        /// <summary>
        /// startDate and endDate are plain DateTime values, which carry no UTC offset, unlike the
        /// DateTimeOffset values used elsewhere; studentCode is a string.
        /// </summary>
        public Task<ICollection<CM_GetFileChanges>> CourseManager_GetCourseChangesAsync(int fileId, string studentCode, DateTime startDate, DateTime endDate) => Call<ICollection<CM_GetFileChanges>>(new { fileId, studentCode, startDate, endDate });
        public Task<ICollection<WP_Line>> CourseManager_Line_AddAsync(int fileId, IEnumerable<WP_Line> items) => Call<ICollection<WP_Line>>(new { fileId, items });
        public Task<int> CourseManager_Line_CountAsync(int fileId) => Call<int>(new { fileId });
        public Task CourseManager_Line_DeleteAsync(long id) => Call(new { id });
        public Task<WP_Line> CourseManager_Line_GetAsync(int itemId) => Call<WP_Line>(new { itemId });
        public Task<ICollection<WP_Line>> CourseManager_Line_ListAsync(int fileId) => Call<ICollection<WP_Line>>(new { fileId });
        public Task<WP_Line> CourseManager_Line_NewAsync(int fileId, string name) => Call<WP_Line>(new { fileId, name });
        public Task CourseManager_Line_RecycleAsync(long id) => Call(new { id });
        public Task CourseManager_Line_RestoreAsync(long id) => Call(new { id });
        public Task<ICollection<WP_Line>> CourseManager_Line_UpdateAsync(IEnumerable<WP_Line> items) => Call<ICollection<WP_Line>>(new { items });
        /// <summary>
        /// The file-level counts for StudentFile and TimetableFile send no argument object.
        /// </summary>
        public Task<int> CourseManager_StudentFile_CountAsync() => Call<int>(null);
        /// <summary>
        /// File deletes take an int id, unlike the long ids of items within a file.
        /// </summary>
        public Task CourseManager_StudentFile_DeleteAsync(int id) => Call(new { id });
        /// <summary>
        /// sofId identifies the student file. The options travel under the property name
        /// wP_ExportOptions, spelled exactly as the parameter is, and the result is a string.
        /// </summary>
        public Task<string> CourseManager_StudentFile_ExportAsync(int sofId, WP_ExportOptions wP_ExportOptions) => Call<string>(new { sofId, wP_ExportOptions });
        public Task<WP_File> CourseManager_StudentFile_GetAsync(int itemId) => Call<WP_File>(new { itemId });
        /// <summary>
        /// Returns int user ids for a file; SetFileUsers below sends fileId and userIds in the
        /// matching shape.
        /// </summary>
        public Task<ICollection<int>> CourseManager_StudentFile_GetFileUsersAsync(int fileId) => Call<ICollection<int>>(new { fileId });
        /// <summary>
        /// Both imports return a collection of ISpreadsheetImportResult; the student file import is
        /// keyed by sofId and the timetable file import by tdfId.
        /// </summary>
        public Task<ICollection<ISpreadsheetImportResult>> CourseManager_StudentFile_ImportAsync(int sofId) => Call<ICollection<ISpreadsheetImportResult>>(new { sofId });
        public Task<ICollection<WP_File>> CourseManager_StudentFile_ListAsync() => Call<ICollection<WP_File>>(null);
        /// <summary>
        /// Returns the same WP_File type as List and likewise sends no argument object.
        /// </summary>
        public Task<ICollection<WP_File>> CourseManager_StudentFile_ListLightAsync() => Call<ICollection<WP_File>>(null);
        public Task CourseManager_StudentFile_SetFileUsersAsync(int fileId, IEnumerable<int> userIds) => Call(new { fileId, userIds });
        public Task<int> CourseManager_Student_CountAsync(int fileId) => Call<int>(new { fileId });
        public Task CourseManager_Student_DeleteAsync(long id) => Call(new { id });
        public Task<WP_Student> CourseManager_Student_GetAsync(int itemId) => Call<WP_Student>(new { itemId });
        public Task<ICollection<WP_Student>> CourseManager_Student_ListAsync(int fileId) => Call<ICollection<WP_Student>>(new { fileId });
        public Task CourseManager_Student_RecycleAsync(long id) => Call(new { id });
        public Task CourseManager_Student_RestoreAsync(long id) => Call(new { id });
        public Task<ICollection<WP_Student>> CourseManager_Student_UpdateAsync(IEnumerable<WP_Student> items) => Call<ICollection<WP_Student>>(new { items });
        public Task<int> CourseManager_Subject_CountAsync(int fileId) => Call<int>(new { fileId });
        public Task CourseManager_Subject_DeleteAsync(long id) => Call(new { id });
        public Task<WP_Subject> CourseManager_Subject_GetAsync(int itemId) => Call<WP_Subject>(new { itemId });
        /// <summary>
        /// Sends a fileId with a sequence of subjectIds and returns a plain Task.
        /// </summary>
        public Task CourseManager_Subject_ImportAsync(int fileId, IEnumerable<int> subjectIds) => Call(new { fileId, subjectIds });
        public Task<ICollection<WP_Subject>> CourseManager_Subject_ListAsync(int fileId) => Call<ICollection<WP_Subject>>(new { fileId });
        public Task<WP_Subject> CourseManager_Subject_NewAsync(int fileId, string code) => Call<WP_Subject>(new { fileId, code });
        public Task CourseManager_Subject_RecycleAsync(long id) => Call(new { id });
        public Task CourseManager_Subject_RestoreAsync(long id) => Call(new { id });
        public Task<ICollection<WP_Subject>> CourseManager_Subject_UpdateAsync(IEnumerable<WP_Subject> items) => Call<ICollection<WP_Subject>>(new { items });
        public Task<int> CourseManager_TimetableFile_CountAsync() => Call<int>(null);
        public Task CourseManager_TimetableFile_DeleteAsync(int id) => Call(new { id });
        /// <summary>
        /// TimetableFile Get and List return CM_File, while StudentFile Get and List return
        /// WP_File.
        /// </summary>
        public Task<CM_File> CourseManager_TimetableFile_GetAsync(int itemId) => Call<CM_File>(new { itemId });
        public Task<ICollection<ISpreadsheetImportResult>> CourseManager_TimetableFile_ImportAsync(int tdfId) => Call<ICollection<ISpreadsheetImportResult>>(new { tdfId });
        public Task<ICollection<CM_File>> CourseManager_TimetableFile_ListAsync() => Call<ICollection<CM_File>>(null);
    }
}
