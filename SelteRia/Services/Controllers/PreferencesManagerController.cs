/*
 * Routes preferences manager calls to the WP data classes, giving files, groups, rules, streams,
 * students and subjects much the same add, count, delete, get, list, new, recycle, restore and
 * update endpoints. Every endpoint reads its arguments from named keys of a JSON body and passes
 * RequestorId, and adds and file-level calls also pass SchoolId. Files are the parent: groups,
 * rules, streams, students and subjects are counted, listed and added by fileId, so a file must
 * exist before its children. File ids are int, while group, rule, stream and student ids are long.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business.WebPreferences;
using SelteRia.Model.WebPreferences;
using ZenvaFen.Dependency;
using ZenvaFen.HTML;
using EditState = SelteRia.Business.EditState;

namespace SelteRia.Services
{
    /// <summary>
    /// The preferences manager (001 PreferencesManagerClient): preference files (in preferences manager mode) with their
    /// groups, rules, streams, students with their receipts and confirmations, and subjects.
    /// </summary>
    public class PreferencesManagerController : ServiceController
    {
        /// <summary>
        /// This sends the HtmlPackage read from content for the receipt given by receiptId, and no
        /// SchoolId is passed.
        /// </summary>
        public Task EmailConfirmations([FromBody] JObject body) => StudentData.EmailConfirmations(body.Arg<int>("receiptId"), body.Arg<HtmlPackage>("content"), RequestorId);

        /// <summary>
        /// The two nulls fill arguments this endpoint never supplies, and the new files are tied to
        /// the current SchoolId rather than to a body value.
        /// </summary>
        public Task<IEnumerable<WP_File>> File_Add([FromBody] JObject body) => FileData.AddWP_Files(body.Arg<WP_File[]>("items"), SchoolId, null, null, RequestorId);
        public Task<int> File_Copy([FromBody] JObject body) => FileData.File_Copy(body.Arg<int>("fileId"), body.Arg<WP_CopyOptions>("options"), RequestorId);
        /// <summary>
        /// Count and List are fixed to FileMode.PreferencesManager, so files in other modes are
        /// neither counted nor listed here, and both pass AuthenticationId as well as RequestorId.
        /// </summary>
        public Task<int> File_Count() => FileData.GetWP_FileCount(SchoolId, WP_File.FileMode.PreferencesManager, RequestorId, AuthenticationId);
        public Task File_Delete([FromBody] JObject body) => FileData.DeleteWP_File(body.Arg<int>("id"), RequestorId);
        /// <summary>
        /// This awaits the bytes from FileData.BuildTIF and returns them Base64-encoded, so the
        /// JSON response carries the export as a string that the client must decode. The argument
        /// order differs from the other calls: RequestorId comes before options, Logger and
        /// AuthenticationId.
        /// </summary>
        public async Task<string> File_Export([FromBody] JObject body) => Convert.ToBase64String(await FileData.BuildTIF(body.Arg<int>("fileId"), SchoolId, RequestorId, body.Arg<WP_ExportOptions>("options"), Logger, AuthenticationId));
        public Task<WP_File> File_Get([FromBody] JObject body) => FileData.GetWP_File(body.Arg<int>("itemId"), RequestorId);
        /// <summary>
        /// This returns user ids, and File_SetFileUsers is the counterpart that writes an int array
        /// read from userIds.
        /// </summary>
        public Task<IEnumerable<int>> File_GetFileUsers([FromBody] JObject body) => FileData.GetFileUsers(body.Arg<int>("fileId"), RequestorId);
        /// <summary>
        /// This imports into fileId from sofId using WP_ImportOptions; the completed-subjects
        /// variant below takes the same ids but no options.
        /// </summary>
        public Task<IEnumerable<ISpreadsheetImportResult>> File_Import([FromBody] JObject body) => FileData.File_Import(SchoolId, body.Arg<int>("fileId"), body.Arg<int>("sofId"), body.Arg<WP_ImportOptions>("options"), RequestorId, AuthenticationId, Logger);
        public Task<IEnumerable<ISpreadsheetImportResult>> File_Import_CompletedSubjects([FromBody] JObject body) => FileData.File_Import_CompletedSubjects(SchoolId, body.Arg<int>("fileId"), body.Arg<int>("sofId"), RequestorId, AuthenticationId, Logger);
        public Task<IEnumerable<WP_File>> File_List() => FileData.GetWP_File_List(SchoolId, WP_File.FileMode.PreferencesManager, RequestorId, AuthenticationId);
        /// <summary>
        /// This is not async: GetNewWP_File returns the WP_File directly, built from the code
        /// value.
        /// </summary>
        public WP_File File_New([FromBody] JObject body) => FileData.GetNewWP_File(body.Arg<string>("code"), RequestorId);
        public Task File_Recycle([FromBody] JObject body) => FileData.RecycleWP_File(body.Arg<int>("id"), RequestorId);
        public Task File_Restore([FromBody] JObject body) => FileData.RestoreWP_File(body.Arg<int>("id"), RequestorId);
        public Task File_SetFileUsers([FromBody] JObject body) => FileData.SetFileUsers(body.Arg<int>("fileId"), body.Arg<int[]>("userIds"), RequestorId);
        /// <summary>
        /// Like File_Add, this passes two nulls, but unlike File_Add it passes no SchoolId.
        /// </summary>
        public Task<IEnumerable<WP_File>> File_Update([FromBody] JObject body) => FileData.UpdateWP_Files(body.Arg<WP_File[]>("items"), null, null, RequestorId);
        /// <summary>
        /// The EditState alias at the top selects SelteRia.Business.EditState for this return type.
        /// </summary>
        public Task<EditState> GetEditStateForFile([FromBody] JObject body) => FileData.GetEditStateForFile(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// This adds a batch of groups to fileId under SchoolId, and Rule_Add and Stream_Add use
        /// the same items, fileId and SchoolId shape.
        /// </summary>
        public Task<IEnumerable<WP_Group>> Group_Add([FromBody] JObject body) => GroupData.AddWP_Groups(body.Arg<WP_Group[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);
        public Task<int> Group_Copy([FromBody] JObject body) => GroupData.WP_Groups_Copy(body.Arg<int>("groupId"), body.Arg<WP_GroupCopyOptions>("options"), RequestorId);
        public Task<int> Group_Count([FromBody] JObject body) => GroupData.GetWP_GroupCount(body.Arg<int>("fileId"), RequestorId);
        /// <summary>
        /// Group, rule, stream and student ids are read as long from the id key, while their parent
        /// fileId stays an int.
        /// </summary>
        public Task Group_Delete([FromBody] JObject body) => GroupData.DeleteWP_Group(body.Arg<long>("id"), RequestorId);
        /// <summary>
        /// The entity Get endpoints read the key itemId, not id.
        /// </summary>
        public Task<WP_Group> Group_Get([FromBody] JObject body) => GroupData.GetWP_Group(body.Arg<long>("itemId"), RequestorId);
        /// <summary>
        /// Group_List, Rule_List, Stream_List and Student_List all fix the flag to true, and no
        /// endpoint here passes false.
        /// </summary>
        public Task<IEnumerable<WP_Group>> Group_List([FromBody] JObject body) => GroupData.GetWP_Group_List(body.Arg<int>("fileId"), true, RequestorId);
        public WP_Group Group_New([FromBody] JObject body) => GroupData.GetNewWP_Group(body.Arg<string>("code"), RequestorId);
        public Task Group_Recycle([FromBody] JObject body) => GroupData.RecycleWP_Group(body.Arg<long>("id"), RequestorId);
        public Task Group_Restore([FromBody] JObject body) => GroupData.RestoreWP_Group(body.Arg<long>("id"), RequestorId);
        /// <summary>
        /// Group, rule and stream updates pass only the items and RequestorId, with no fileId or
        /// SchoolId.
        /// </summary>
        public Task<IEnumerable<WP_Group>> Group_Update([FromBody] JObject body) => GroupData.UpdateWP_Groups(body.Arg<WP_Group[]>("items"), RequestorId);

        public Task<IEnumerable<WP_Rule>> Rule_Add([FromBody] JObject body) => RuleData.AddWP_Rules(body.Arg<WP_Rule[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);
        public Task<int> Rule_Count([FromBody] JObject body) => RuleData.GetWP_RuleCount(body.Arg<int>("fileId"), RequestorId);
        public Task Rule_Delete([FromBody] JObject body) => RuleData.DeleteWP_Rule(body.Arg<long>("id"), RequestorId);
        public Task<WP_Rule> Rule_Get([FromBody] JObject body) => RuleData.GetWP_Rule(body.Arg<long>("itemId"), RequestorId);
        public Task<IEnumerable<WP_Rule>> Rule_List([FromBody] JObject body) => RuleData.GetWP_Rule_List(body.Arg<int>("fileId"), true, RequestorId);
        /// <summary>
        /// Rule_New reads name, where Group_New and Stream_New read code.
        /// </summary>
        public WP_Rule Rule_New([FromBody] JObject body) => RuleData.GetNewWP_Rule(body.Arg<string>("name"), RequestorId);
        public Task Rule_Recycle([FromBody] JObject body) => RuleData.RecycleWP_Rule(body.Arg<long>("id"), RequestorId);
        public Task Rule_Restore([FromBody] JObject body) => RuleData.RestoreWP_Rule(body.Arg<long>("id"), RequestorId);
        public Task<IEnumerable<WP_Rule>> Rule_Update([FromBody] JObject body) => RuleData.UpdateWP_Rules(body.Arg<WP_Rule[]>("items"), RequestorId);

        public Task<IEnumerable<WP_Stream>> Stream_Add([FromBody] JObject body) => StreamData.AddWP_Streams(body.Arg<WP_Stream[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);
        public Task<int> Stream_Count([FromBody] JObject body) => StreamData.GetWP_StreamCount(body.Arg<int>("fileId"), RequestorId);
        public Task Stream_Delete([FromBody] JObject body) => StreamData.DeleteWP_Stream(body.Arg<long>("id"), RequestorId);
        public Task<WP_Stream> Stream_Get([FromBody] JObject body) => StreamData.GetWP_Stream(body.Arg<long>("itemId"), RequestorId);
        public Task<IEnumerable<WP_Stream>> Stream_List([FromBody] JObject body) => StreamData.GetWP_Stream_List(body.Arg<int>("fileId"), true, RequestorId);
        public WP_Stream Stream_New([FromBody] JObject body) => StreamData.GetNewWP_Stream(body.Arg<string>("code"), RequestorId);
        public Task Stream_Recycle([FromBody] JObject body) => StreamData.RecycleWP_Stream(body.Arg<long>("id"), RequestorId);
        public Task Stream_Restore([FromBody] JObject body) => StreamData.RestoreWP_Stream(body.Arg<long>("id"), RequestorId);
        public Task<IEnumerable<WP_Stream>> Stream_Update([FromBody] JObject body) => StreamData.UpdateWP_Streams(body.Arg<WP_Stream[]>("items"), RequestorId);

        /// <summary>
        /// This submits the confirmation for one receipt. Student_Confirmations writes a batch of
        /// WP_ParentConfirmation for the same receiptId and returns them, and
        /// Student_GetConfirmations reads them.
        /// </summary>
        public Task Student_Confirmation([FromBody] JObject body) => StudentData.SubmitWPReceiptConfirmation(body.Arg<long>("receiptId"), SchoolId, RequestorId);
        public Task<IEnumerable<WP_ParentConfirmation>> Student_Confirmations([FromBody] JObject body) => StudentData.UpdateWPReceiptConfirmations(body.Arg<WP_ParentConfirmation[]>("confirmations"), body.Arg<long>("receiptId"), SchoolId, RequestorId);
        public Task<int> Student_Count([FromBody] JObject body) => StudentData.GetWP_StudentCount(body.Arg<int>("fileId"), RequestorId);
        public Task Student_Delete([FromBody] JObject body) => StudentData.DeleteWP_Student(body.Arg<long>("id"), RequestorId);
        public Task<WP_Student> Student_Get([FromBody] JObject body) => StudentData.GetWP_Student(body.Arg<long>("itemId"), RequestorId);
        public Task<IEnumerable<WP_ParentConfirmation>> Student_GetConfirmations([FromBody] JObject body) => StudentData.GetWPReceiptConfirmations(body.Arg<long>("receiptId"), RequestorId);
        /// <summary>
        /// This adds students by their ids and a studentGroupId instead of a fileId, and
        /// Subject_Import has the same shape.
        /// </summary>
        public Task<IEnumerable<WP_Student>> Student_Import([FromBody] JObject body) => StudentData.BatchAddStudents(body.Arg<int[]>("studentIds"), body.Arg<int>("studentGroupId"), RequestorId);
        public Task<IEnumerable<WP_Student>> Student_List([FromBody] JObject body) => StudentData.GetWP_Student_List(body.Arg<int>("fileId"), true, RequestorId);
        public Task<WP_Receipt> Student_Receipt([FromBody] JObject body) => StudentData.AddWPReceipt(body.Arg<WP_Receipt>("receipt"), body.Arg<long>("studentId"), SchoolId, RequestorId);
        public Task Student_Recycle([FromBody] JObject body) => StudentData.RecycleWP_Student(body.Arg<long>("id"), RequestorId);
        public Task Student_Restore([FromBody] JObject body) => StudentData.RestoreWP_Student(body.Arg<long>("id"), RequestorId);
        /// <summary>
        /// The trailing false is fixed, and this endpoint never passes true.
        /// </summary>
        public Task<IEnumerable<WP_Student>> Student_Update([FromBody] JObject body) => StudentData.UpdateWP_Students(body.Arg<WP_Student[]>("items"), SchoolId, RequestorId, false);

        public Task<IEnumerable<WP_Subject>> SubjectAdd([FromBody] JObject body) => SubjectData.AddSubjects(body.Arg<WP_Subject[]>("items"), SchoolId, RequestorId);
        public Task<int> Subject_Count([FromBody] JObject body) => SubjectData.GetSubjectCount(body.Arg<int>("fileId"), RequestorId);
        /// <summary>
        /// The single id is wrapped in a one-element collection expression, because SubjectData's
        /// delete, recycle and restore calls take many ids. Subject_Recycle and Subject_Restore do
        /// the same.
        /// </summary>
        public Task Subject_Delete([FromBody] JObject body) => SubjectData.DeleteSubjects([body.Arg<long>("id")], RequestorId);
        public Task<WP_Subject> Subject_Get([FromBody] JObject body) => SubjectData.GetSubject(body.Arg<int>("itemId"), RequestorId);
        public Task<IEnumerable<WP_Subject>> Subject_Import([FromBody] JObject body) => SubjectData.ImportSubjects(body.Arg<int[]>("subjectIds"), body.Arg<int>("studentGroupId"), RequestorId);
        public Task<IEnumerable<WP_Subject>> Subject_List([FromBody] JObject body) => SubjectData.GetSubjectList(body.Arg<int>("fileId"), RequestorId);
        /// <summary>
        /// Unlike the other New endpoints, Subject_New also takes fileId as well as code.
        /// </summary>
        public WP_Subject Subject_New([FromBody] JObject body) => SubjectData.GetNewWP_Subject(body.Arg<int>("fileId"), body.Arg<string>("code"), RequestorId);
        public Task Subject_Recycle([FromBody] JObject body) => SubjectData.RecycleSubjects([body.Arg<long>("id")], RequestorId);
        public Task Subject_Restore([FromBody] JObject body) => SubjectData.RestoreSubjects([body.Arg<long>("id")], RequestorId);
        /// <summary>
        /// Like Student_Update, this passes SchoolId, unlike the group, rule and stream updates.
        /// </summary>
        public Task<IEnumerable<WP_Subject>> Subject_Update([FromBody] JObject body) => SubjectData.UpdateSubjects(body.Arg<WP_Subject[]>("items"), SchoolId, RequestorId);
    }
}
