// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Most entity families here (file, group, rule, stream, student, subject) repeat one pattern:
    /// Add sends the parent fileId with the items, Update sends the items alone, Get keys on itemId
    /// and Delete, Recycle and Restore key on id.
    /// </summary>
    public class PreferencesManagerClient : ServiceClientBase
    {
        /// <summary>
        /// Every operation in this class shares this base name.
        /// </summary>
        public PreferencesManagerClient() : base("PreferencesManager") { }

        /// <summary>
        /// receiptId is an int here, unlike the long receiptId of the student confirmation methods,
        /// so a long receipt id needs an explicit cast before it can be passed.
        /// </summary>
        public Task PreferencesManager_EmailConfirmationsAsync(int receiptId, HtmlPackage content) => Call(new { receiptId, content });
        /// <summary>
        /// Unlike the child families, file items are sent without any parent id.
        /// </summary>
        public Task<ICollection<WP_File>> PreferencesManager_File_AddAsync(IEnumerable<WP_File> items) => Call<ICollection<WP_File>>(new { items });
        /// <summary>
        /// The two values go as members fileId and options of one object; the result is read back
        /// as a plain int.
        /// </summary>
        public Task<int> PreferencesManager_File_CopyAsync(int fileId, WP_CopyOptions options) => Call<int>(new { fileId, options });
        /// <summary>
        /// Passes null, so the count is not narrowed by any caller-supplied filter.
        /// </summary>
        public Task<int> PreferencesManager_File_CountAsync() => Call<int>(null);
        public Task PreferencesManager_File_DeleteAsync(int id) => Call(new { id });
        /// <summary>
        /// The export result is returned as a single string.
        /// </summary>
        public Task<string> PreferencesManager_File_ExportAsync(int fileId, WP_ExportOptions options) => Call<string>(new { fileId, options });
        /// <summary>
        /// Keyed on a string student code rather than an id, and typed to return a collection of
        /// files.
        /// </summary>
        public Task<ICollection<WP_File>> PreferencesManager_File_FindStudentAsync(string studentCode) => Call<ICollection<WP_File>>(new { studentCode });
        /// <summary>
        /// The key member is itemId, not id as in the delete, recycle and restore calls, so the two
        /// groups of methods cannot share one payload shape without changing member names.
        /// </summary>
        public Task<WP_File> PreferencesManager_File_GetAsync(int itemId) => Call<WP_File>(new { itemId });
        /// <summary>
        /// Returns the same ICollection&lt;int&gt; shape that the user-setting call below accepts
        /// as IEnumerable&lt;int&gt;, so a list read here can be edited and sent straight back.
        /// </summary>
        public Task<ICollection<int>> PreferencesManager_File_GetFileUsersAsync(int fileId) => Call<ICollection<int>>(new { fileId });
        /// <summary>
        /// Three members are sent in initializer order: fileId, sofId, options. fileId and sofId
        /// are both int, so swapping them compiles without complaint.
        /// </summary>
        public Task<ICollection<ISpreadsheetImportResult>> PreferencesManager_File_ImportAsync(int fileId, int sofId, WP_ImportOptions options) => Call<ICollection<ISpreadsheetImportResult>>(new { fileId, sofId, options });
        /// <summary>
        /// Same fileId and sofId pair as the general import but with no options object.
        /// </summary>
        public Task<ICollection<ISpreadsheetImportResult>> PreferencesManager_File_Import_CompletedSubjectsAsync(int fileId, int sofId) => Call<ICollection<ISpreadsheetImportResult>>(new { fileId, sofId });
        public Task<ICollection<WP_File>> PreferencesManager_File_ListAsync() => Call<ICollection<WP_File>>(null);
        /// <summary>
        /// Only a code is sent; no fileId ties the new file to anything.
        /// </summary>
        public Task<WP_File> PreferencesManager_File_NewAsync(string code) => Call<WP_File>(new { code });
        public Task PreferencesManager_File_RecycleAsync(int id) => Call(new { id });
        public Task PreferencesManager_File_RestoreAsync(int id) => Call(new { id });
        /// <summary>
        /// The whole user list is sent in one call together with fileId.
        /// </summary>
        public Task PreferencesManager_File_SetFileUsersAsync(int fileId, IEnumerable<int> userIds) => Call(new { fileId, userIds });
        public Task<string> PreferencesManager_File_SpreadsheetAsync(int fileId) => Call<string>(new { fileId });
        public Task<ICollection<WP_File>> PreferencesManager_File_UpdateAsync(IEnumerable<WP_File> items) => Call<ICollection<WP_File>>(new { items });
        /// <summary>
        /// The only call in this class whose result is an EditState.
        /// </summary>
        public Task<EditState> PreferencesManager_GetEditStateForFileAsync(int fileId) => Call<EditState>(new { fileId });
        /// <summary>
        /// The parent fileId is sent alongside the group items.
        /// </summary>
        public Task<ICollection<WP_Group>> PreferencesManager_Group_AddAsync(int fileId, IEnumerable<WP_Group> items) => Call<ICollection<WP_Group>>(new { fileId, items });
        /// <summary>
        /// Uses WP_GroupCopyOptions rather than the WP_CopyOptions that the file copy takes.
        /// </summary>
        public Task<int> PreferencesManager_Group_CopyAsync(int groupId, WP_GroupCopyOptions options) => Call<int>(new { groupId, options });
        public Task<int> PreferencesManager_Group_CountAsync(int fileId) => Call<int>(new { fileId });
        /// <summary>
        /// Group delete, recycle and restore take a long id while the get takes an int itemId; an
        /// id such as 2,147,483,648 fits these parameters but would need a narrowing cast to reach
        /// the get, where it would not fit.
        /// </summary>
        public Task PreferencesManager_Group_DeleteAsync(long id) => Call(new { id });
        public Task<WP_Group> PreferencesManager_Group_GetAsync(int itemId) => Call<WP_Group>(new { itemId });
        public Task<ICollection<WP_Group>> PreferencesManager_Group_ListAsync(int fileId) => Call<ICollection<WP_Group>>(new { fileId });
        /// <summary>
        /// Like the file version, only a code is sent.
        /// </summary>
        public Task<WP_Group> PreferencesManager_Group_NewAsync(string code) => Call<WP_Group>(new { code });
        public Task PreferencesManager_Group_RecycleAsync(long id) => Call(new { id });
        public Task PreferencesManager_Group_RestoreAsync(long id) => Call(new { id });
        /// <summary>
        /// Update carries no fileId, only the items themselves.
        /// </summary>
        public Task<ICollection<WP_Group>> PreferencesManager_Group_UpdateAsync(IEnumerable<WP_Group> items) => Call<ICollection<WP_Group>>(new { items });
        /// <summary>
        /// Same fileId-plus-items shape as the group add.
        /// </summary>
        public Task<ICollection<WP_Rule>> PreferencesManager_Rule_AddAsync(int fileId, IEnumerable<WP_Rule> items) => Call<ICollection<WP_Rule>>(new { fileId, items });
        public Task<int> PreferencesManager_Rule_CountAsync(int fileId) => Call<int>(new { fileId });
        public Task PreferencesManager_Rule_DeleteAsync(long id) => Call(new { id });
        public Task<WP_Rule> PreferencesManager_Rule_GetAsync(int itemId) => Call<WP_Rule>(new { itemId });
        public Task<ICollection<WP_Rule>> PreferencesManager_Rule_ListAsync(int fileId) => Call<ICollection<WP_Rule>>(new { fileId });
        /// <summary>
        /// Rules are created from a name, where the other families send a code.
        /// </summary>
        public Task<WP_Rule> PreferencesManager_Rule_NewAsync(string name) => Call<WP_Rule>(new { name });
        public Task PreferencesManager_Rule_RecycleAsync(long id) => Call(new { id });
        public Task PreferencesManager_Rule_RestoreAsync(long id) => Call(new { id });
        /// <summary>
        /// Items only; any parent link must already be inside each rule.
        /// </summary>
        public Task<ICollection<WP_Rule>> PreferencesManager_Rule_UpdateAsync(IEnumerable<WP_Rule> items) => Call<ICollection<WP_Rule>>(new { items });
        /// <summary>
        /// Streams follow the same fileId-plus-items shape as groups and rules.
        /// </summary>
        public Task<ICollection<WP_Stream>> PreferencesManager_Stream_AddAsync(int fileId, IEnumerable<WP_Stream> items) => Call<ICollection<WP_Stream>>(new { fileId, items });
        public Task<int> PreferencesManager_Stream_CountAsync(int fileId) => Call<int>(new { fileId });
        public Task PreferencesManager_Stream_DeleteAsync(long id) => Call(new { id });
        public Task<WP_Stream> PreferencesManager_Stream_GetAsync(int itemId) => Call<WP_Stream>(new { itemId });
        public Task<ICollection<WP_Stream>> PreferencesManager_Stream_ListAsync(int fileId) => Call<ICollection<WP_Stream>>(new { fileId });
        /// <summary>
        /// Only a code is sent.
        /// </summary>
        public Task<WP_Stream> PreferencesManager_Stream_NewAsync(string code) => Call<WP_Stream>(new { code });
        /// <summary>
        /// long id, matching the group and rule recycle calls.
        /// </summary>
        public Task PreferencesManager_Stream_RecycleAsync(long id) => Call(new { id });
        public Task PreferencesManager_Stream_RestoreAsync(long id) => Call(new { id });
        public Task<ICollection<WP_Stream>> PreferencesManager_Stream_UpdateAsync(IEnumerable<WP_Stream> items) => Call<ICollection<WP_Stream>>(new { items });
        /// <summary>
        /// long receiptId with no result; the plural method below sends the confirmations
        /// themselves and returns a collection.
        /// </summary>
        public Task PreferencesManager_Student_ConfirmationAsync(long receiptId) => Call(new { receiptId });
        /// <summary>
        /// Sends receiptId together with the confirmation items, as two members of one object.
        /// </summary>
        public Task<ICollection<WP_ParentConfirmation>> PreferencesManager_Student_ConfirmationsAsync(long receiptId, IEnumerable<WP_ParentConfirmation> confirmations) => Call<ICollection<WP_ParentConfirmation>>(new { receiptId, confirmations });
        public Task<int> PreferencesManager_Student_CountAsync(int fileId) => Call<int>(new { fileId });
        public Task PreferencesManager_Student_DeleteAsync(long id) => Call(new { id });
        public Task<WP_Student> PreferencesManager_Student_GetAsync(int itemId) => Call<WP_Student>(new { itemId });
        /// <summary>
        /// Read side of the confirmation calls, keyed on the same long receiptId.
        /// </summary>
        public Task<ICollection<WP_ParentConfirmation>> PreferencesManager_Student_GetConfirmationsAsync(long receiptId) => Call<ICollection<WP_ParentConfirmation>>(new { receiptId });
        /// <summary>
        /// Keyed on studentGroupId rather than fileId, with the student ids sent as one sequence.
        /// </summary>
        public Task<ICollection<WP_Student>> PreferencesManager_Student_ImportAsync(int studentGroupId, IEnumerable<int> studentIds) => Call<ICollection<WP_Student>>(new { studentGroupId, studentIds });
        public Task<ICollection<WP_Student>> PreferencesManager_Student_ListAsync(int fileId) => Call<ICollection<WP_Student>>(new { fileId });
        /// <summary>
        /// studentId is a long and is sent together with the receipt object as members studentId
        /// and receipt.
        /// </summary>
        public Task<WP_Receipt> PreferencesManager_Student_ReceiptAsync(long studentId, WP_Receipt receipt) => Call<WP_Receipt>(new { studentId, receipt });
        /// <summary>
        /// long id, like the other student delete and restore calls.
        /// </summary>
        public Task PreferencesManager_Student_RecycleAsync(long id) => Call(new { id });
        public Task PreferencesManager_Student_RestoreAsync(long id) => Call(new { id });
        public Task<ICollection<WP_Student>> PreferencesManager_Student_UpdateAsync(IEnumerable<WP_Student> items) => Call<ICollection<WP_Student>>(new { items });
        /// <summary>
        /// fileId plus items, the same shape as the other families' add calls.
        /// </summary>
        public Task<ICollection<WP_Subject>> PreferencesManager_SubjectAddAsync(int fileId, IEnumerable<WP_Subject> items) => Call<ICollection<WP_Subject>>(new { fileId, items });
        public Task<int> PreferencesManager_Subject_CountAsync(int fileId) => Call<int>(new { fileId });
        public Task PreferencesManager_Subject_DeleteAsync(long id) => Call(new { id });
        public Task<WP_Subject> PreferencesManager_Subject_GetAsync(int itemId) => Call<WP_Subject>(new { itemId });
        /// <summary>
        /// Mirrors the student import: studentGroupId plus a sequence of subject ids.
        /// </summary>
        public Task<ICollection<WP_Subject>> PreferencesManager_Subject_ImportAsync(int studentGroupId, IEnumerable<int> subjectIds) => Call<ICollection<WP_Subject>>(new { studentGroupId, subjectIds });
        public Task<ICollection<WP_Subject>> PreferencesManager_Subject_ListAsync(int fileId) => Call<ICollection<WP_Subject>>(new { fileId });
        /// <summary>
        /// Unlike every other New method in this class, this one sends fileId as well as code.
        /// </summary>
        public Task<WP_Subject> PreferencesManager_Subject_NewAsync(int fileId, string code) => Call<WP_Subject>(new { fileId, code });
        public Task PreferencesManager_Subject_RecycleAsync(long id) => Call(new { id });
        public Task PreferencesManager_Subject_RestoreAsync(long id) => Call(new { id });
        /// <summary>
        /// Items only, as with the other update calls.
        /// </summary>
        public Task<ICollection<WP_Subject>> PreferencesManager_Subject_UpdateAsync(IEnumerable<WP_Subject> items) => Call<ICollection<WP_Subject>>(new { items });
    }
}
