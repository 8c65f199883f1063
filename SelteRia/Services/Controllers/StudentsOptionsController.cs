/*
 * Forwards student options actions to the StudentOptions data classes, in one block per item type.
 * Adds and updates send "items" with SchoolId, counts and lists read "fileId", and deletes take an
 * array of long "itemIds", so several items go in one call. File actions differ: they read a
 * single int "id" and wrap it in a one-element collection for the batch methods. SubjectUpdate
 * alone goes through Returning.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business.StudentOptions;
using SelteRia.Model.StudentOptions;

namespace SelteRia.Services
{
    /// <summary>
    /// The student options files with their constraints, lines, links, options, students, subjects and views
    /// (001 StudentsOptionsClient). The items carry their file; the client's fileId is for the reads.
    /// </summary>
    public class StudentsOptionsController : ServiceController
    {
        public Task<IEnumerable<SO_Constraint>> ConstraintAdd([FromBody] JObject body) => ConstraintData.AddConstraints(body.Arg<SO_Constraint[]>("items"), SchoolId, RequestorId);
        public Task<int> ConstraintCount([FromBody] JObject body) => ConstraintData.GetConstraintCount(body.Arg<int>("fileId"), RequestorId);
        /// <summary>
        /// Item ids are long while file ids are int. The same split holds for lines, links,
        /// options, students, subjects and views.
        /// </summary>
        public Task ConstraintDelete([FromBody] JObject body) => ConstraintData.DeleteConstraints(body.Arg<long[]>("itemIds"), RequestorId);
        /// <summary>
        /// Lists take the file id with no flag, unlike the staffing lists, which pass true.
        /// </summary>
        public Task<IEnumerable<SO_Constraint>> ConstraintList([FromBody] JObject body) => ConstraintData.GetConstraintList(body.Arg<int>("fileId"), RequestorId);
        public Task<IEnumerable<SO_Constraint>> ConstraintUpdate([FromBody] JObject body) => ConstraintData.UpdateConstraints(body.Arg<SO_Constraint[]>("items"), SchoolId, RequestorId);

        public Task<IEnumerable<SO_File>> File_Add([FromBody] JObject body) => FileData.AddSO_Files(body.Arg<SO_File[]>("items"), SchoolId, RequestorId);
        public Task<int> File_Count() => FileData.GetFileCount(SchoolId, RequestorId);
        /// <summary>
        /// The single "id" is wrapped in a collection so that DeleteSO_Files, which takes several,
        /// handles one file. File_Recycle and File_Restore do the same.
        /// </summary>
        public Task File_Delete([FromBody] JObject body) => FileData.DeleteSO_Files([body.Arg<int>("id")], RequestorId);
        /// <summary>
        /// File_Get reads "itemId", while Delete, Recycle and Restore read "id".
        /// </summary>
        public Task<SO_File> File_Get([FromBody] JObject body) => FileData.GetFile(body.Arg<int>("itemId"), RequestorId);
        /// <summary>
        /// Returns one SO_File for a "sofId", whereas File_GetByTT_File returns every file found
        /// for a "ttfId".
        /// </summary>
        public Task<SO_File> File_GetBySOF([FromBody] JObject body) => FileData.GetSO_FileBySOF(body.Arg<int>("sofId"), RequestorId);
        public Task<IEnumerable<SO_File>> File_GetByTT_File([FromBody] JObject body) => FileData.GetSO_FilesByTT_File(body.Arg<int>("ttfId"), RequestorId);
        /// <summary>
        /// Unlike every other action here, linking passes no RequestorId, only the two file ids.
        /// </summary>
        public Task File_Link_SOTTFile([FromBody] JObject body) => FileData.Link_SOTTFile(body.Arg<int>("soFileId"), body.Arg<int>("ttfId"));
        public Task<IEnumerable<SO_File>> File_List() => FileData.GetFileList(SchoolId, RequestorId);
        public Task File_Recycle([FromBody] JObject body) => FileData.RecycleSO_Files([body.Arg<int>("id")], RequestorId);
        public Task File_Restore([FromBody] JObject body) => FileData.RestoreSO_Files([body.Arg<int>("id")], RequestorId);
        public Task<IEnumerable<SO_File>> File_Update([FromBody] JObject body) => FileData.UpdateSO_Files(body.Arg<SO_File[]>("items"), RequestorId);

        public Task<IEnumerable<SO_Line>> LineAdd([FromBody] JObject body) => LineData.AddLines(body.Arg<SO_Line[]>("items"), SchoolId, RequestorId);
        public Task<int> LineCount([FromBody] JObject body) => LineData.GetLineCount(body.Arg<int>("fileId"), RequestorId);
        public Task LineDelete([FromBody] JObject body) => LineData.DeleteLines(body.Arg<long[]>("itemIds"), RequestorId);
        public Task<IEnumerable<SO_Line>> LineList([FromBody] JObject body) => LineData.GetLineList(body.Arg<int>("fileId"), RequestorId);
        public Task<IEnumerable<SO_Line>> LineUpdate([FromBody] JObject body) => LineData.UpdateLines(body.Arg<SO_Line[]>("items"), SchoolId, RequestorId);

        public Task<IEnumerable<SO_Link>> LinkAdd([FromBody] JObject body) => LinkData.AddLinks(body.Arg<SO_Link[]>("items"), SchoolId, RequestorId);
        public Task<int> LinkCount([FromBody] JObject body) => LinkData.GetLinkCount(body.Arg<int>("fileId"), RequestorId);
        public Task LinkDelete([FromBody] JObject body) => LinkData.DeleteLinks(body.Arg<long[]>("itemIds"), RequestorId);
        public Task<IEnumerable<SO_Link>> LinkList([FromBody] JObject body) => LinkData.GetLinkList(body.Arg<int>("fileId"), RequestorId);
        public Task<IEnumerable<SO_Link>> LinkUpdate([FromBody] JObject body) => LinkData.UpdateLinks(body.Arg<SO_Link[]>("items"), SchoolId, RequestorId);

        public Task<IEnumerable<SO_Option>> OptionAdd([FromBody] JObject body) => OptionData.AddOptions(body.Arg<SO_Option[]>("items"), SchoolId, RequestorId);
        public Task<int> OptionCount([FromBody] JObject body) => OptionData.GetOptionCount(body.Arg<int>("fileId"), RequestorId);
        public Task OptionDelete([FromBody] JObject body) => OptionData.DeleteOptions(body.Arg<long[]>("itemIds"), RequestorId);
        public Task<IEnumerable<SO_Option>> OptionList([FromBody] JObject body) => OptionData.GetOptionList(body.Arg<int>("fileId"), RequestorId);
        public Task<IEnumerable<SO_Option>> OptionUpdate([FromBody] JObject body) => OptionData.UpdateOptions(body.Arg<SO_Option[]>("items"), SchoolId, RequestorId);

        public Task<int> StudentCount([FromBody] JObject body) => StudentData.GetStudentCount(body.Arg<int>("fileId"), RequestorId);
        public Task StudentDelete([FromBody] JObject body) => StudentData.DeleteStudents(body.Arg<long[]>("itemIds"), RequestorId);
        /// <summary>
        /// Passes int "itemIds" with "fileId" and returns the SO_File that ImportStudents gives
        /// back; SubjectImport has the same shape.
        /// </summary>
        public Task<SO_File> StudentImport([FromBody] JObject body) => StudentData.ImportStudents(body.Arg<int[]>("itemIds"), body.Arg<int>("fileId"), RequestorId);
        public Task<IEnumerable<SO_Student>> StudentList([FromBody] JObject body) => StudentData.GetStudentList(body.Arg<int>("fileId"), RequestorId);
        /// <summary>
        /// StudentUpdate passes no SchoolId, unlike the other item Update actions in this
        /// controller.
        /// </summary>
        public Task<IEnumerable<SO_Student>> StudentUpdate([FromBody] JObject body) => StudentData.UpdateStudents(body.Arg<SO_Student[]>("items"), RequestorId);

        public Task<IEnumerable<SO_Subject>> SubjectAdd([FromBody] JObject body) => SubjectData.AddSubjects(body.Arg<SO_Subject[]>("items"), SchoolId, RequestorId);
        public Task<int> SubjectCount([FromBody] JObject body) => SubjectData.GetSubjectCount(body.Arg<int>("fileId"), RequestorId);
        public Task SubjectDelete([FromBody] JObject body) => SubjectData.DeleteSubjects(body.Arg<long[]>("itemIds"), RequestorId);
        public Task<SO_File> SubjectImport([FromBody] JObject body) => SubjectData.ImportSubjects(body.Arg<int[]>("itemIds"), body.Arg<int>("fileId"), RequestorId);
        public Task<IEnumerable<SO_Subject>> SubjectList([FromBody] JObject body) => SubjectData.GetSubjectList(body.Arg<int>("fileId"), RequestorId);
        /// <summary>005 returns nothing: the client has the items it sent back, their keys written.</summary>
        public Task<IEnumerable<SO_Subject>> SubjectUpdate([FromBody] JObject body) => Returning(body.Arg<SO_Subject[]>("items"), items => SubjectData.UpdateSubjects(items, SchoolId, RequestorId));

        public Task<IEnumerable<SO_View>> ViewAdd([FromBody] JObject body) => ViewData.AddViews(body.Arg<SO_View[]>("items"), SchoolId, RequestorId);
        public Task<int> ViewCount([FromBody] JObject body) => ViewData.GetViewCount(body.Arg<int>("fileId"), RequestorId);
        public Task ViewDelete([FromBody] JObject body) => ViewData.DeleteViews(body.Arg<long[]>("itemIds"), RequestorId);
        public Task<IEnumerable<SO_View>> ViewList([FromBody] JObject body) => ViewData.GetViewList(body.Arg<int>("fileId"), RequestorId);
        public Task<IEnumerable<SO_View>> ViewUpdate([FromBody] JObject body) => ViewData.UpdateViews(body.Arg<SO_View[]>("items"), SchoolId, RequestorId);

        /// <summary>
        /// Awaits job on the array, then returns that same array, so any change job makes to those
        /// instances shows in the response. If job throws, the exception reaches the caller and
        /// nothing is returned.
        /// </summary>
        private static async Task<IEnumerable<T>> Returning<T>(T[] items, Func<IEnumerable<T>, Task> job)
        {
            // The await has to finish before the return, or the items would be sent back before
            // job had completed.
            await job(items);
            return items;
        }
    }
}
