/*
 * Routes the course manager's calls to its data classes, one group per kind of record: classes,
 * constraints, lines, students, subjects, composites, student files and timetable files. Nearly
 * every call reads its arguments from the JSON body and passes the session's RequestorId. SchoolId
 * is added for adds, some updates, and school-wide lists and counts. Items inside a student file
 * are reached through its fileId.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business.WebPreferences;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Model.CourseManager;
using SelteRia.Model.WebPreferences;
using ZenvaFen.Dependency;
using ZenvaFen.HTML;
using CompositeData = SelteRia.Business.CourseManager.CompositeData;
using TimetableFileData = SelteRia.Business.CourseManager.FileData;

namespace SelteRia.Services
{
    /// <summary>
    /// The course manager (001 CourseManagerClient): its timetable files and composites, and its student files (preference
    /// files in course manager mode) with their classes, constraints, lines, students and subjects.
    /// </summary>
    public class CourseManagerController : ServiceController
    {
        /// <summary>
        /// The record groups share one pattern: Add and List take the fileId the items belong to,
        /// Get reads an int itemId, and Delete, Recycle and Restore read a long id. New returns the
        /// item directly rather than as a Task.
        /// </summary>
        public Task<IEnumerable<WP_Class>> Class_Add([FromBody] JObject body) => ClassData.AddWP_Classes(body.Arg<WP_Class[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);
        public Task<int> Class_Count([FromBody] JObject body) => ClassData.GetWP_ClassCount(body.Arg<int>("fileId"), RequestorId);
        public Task Class_Delete([FromBody] JObject body) => ClassData.DeleteWP_Class(body.Arg<long>("id"), RequestorId);
        public Task<WP_Class> Class_Get([FromBody] JObject body) => ClassData.GetWP_Class(body.Arg<int>("itemId"), RequestorId);
        /// <summary>
        /// The flag is always true here; no method in this class passes false.
        /// </summary>
        public Task<IEnumerable<WP_Class>> Class_List([FromBody] JObject body) => ClassData.GetWP_Class_List(body.Arg<int>("fileId"), true, RequestorId);
        /// <summary>
        /// Needs fileId and the code the new class will carry; Line_New reads name instead of code.
        /// </summary>
        public WP_Class Class_New([FromBody] JObject body) => ClassData.GetNewWP_Class(body.Arg<int>("fileId"), body.Arg<string>("code"), RequestorId);
        public Task Class_Recycle([FromBody] JObject body) => ClassData.RecycleWP_Class(body.Arg<long>("id"), RequestorId);
        public Task Class_Restore([FromBody] JObject body) => ClassData.RestoreWP_Class(body.Arg<long>("id"), RequestorId);
        public Task<IEnumerable<WP_Class>> Class_Update([FromBody] JObject body) => ClassData.UpdateWP_Classes(body.Arg<WP_Class[]>("items"), RequestorId);

        /// <summary>
        /// Composites depart from the pattern: Add, Update and Delete return no result, Delete
        /// takes whole items rather than an id, and Count covers the school rather than a file.
        /// </summary>
        public Task<IEnumerable<CM_CompositeDigest>> CompositeDigest_List([FromBody] JObject body) => CompositeData.GetCM_CompositeDigest_ListForFile(SchoolId, body.Arg<int>("fileId"), RequestorId);
        public Task Composite_Add([FromBody] JObject body) => CompositeData.AddCM_Composites(body.Arg<CM_Composite[]>("items"), SchoolId, RequestorId);
        public Task<int> Composite_Count() => CompositeData.GetCM_CompositeCount(SchoolId, RequestorId);
        public Task Composite_Delete([FromBody] JObject body) => CompositeData.DeleteCM_Composites(body.Arg<CM_Composite[]>("items"), RequestorId);
        /// <summary>
        /// Both this and CompositeDigest_List take fileId with the school; the digest form returns
        /// CM_CompositeDigest records.
        /// </summary>
        public Task<IEnumerable<CM_Composite>> Composite_List([FromBody] JObject body) => CompositeData.GetCM_Composite_ListForFile(SchoolId, body.Arg<int>("fileId"), RequestorId);
        public Task Composite_Update([FromBody] JObject body) => CompositeData.UpdateCM_Composites(body.Arg<CM_Composite[]>("items"), SchoolId, RequestorId);

        public Task<IEnumerable<WP_Constraint>> Constraint_Add([FromBody] JObject body) => ConstraintData.AddWP_Constraints(body.Arg<WP_Constraint[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);
        /// <summary>
        /// Counts within the file in fileId; only the composite and file counts are per school.
        /// </summary>
        public Task<int> Constraint_Count([FromBody] JObject body) => ConstraintData.GetWP_ConstraintCount(body.Arg<int>("fileId"), RequestorId);
        public Task Constraint_Delete([FromBody] JObject body) => ConstraintData.DeleteWP_Constraint(body.Arg<long>("id"), RequestorId);
        public Task<WP_Constraint> Constraint_Get([FromBody] JObject body) => ConstraintData.GetWP_Constraint(body.Arg<int>("itemId"), RequestorId);
        public Task<IEnumerable<WP_Constraint>> Constraint_List([FromBody] JObject body) => ConstraintData.GetWP_Constraint_List(body.Arg<int>("fileId"), true, RequestorId);
        public WP_Constraint Constraint_New([FromBody] JObject body) => ConstraintData.GetNewWP_Constraint(body.Arg<int>("fileId"), body.Arg<string>("code"), RequestorId);
        public Task Constraint_Recycle([FromBody] JObject body) => ConstraintData.RecycleWP_Constraint(body.Arg<long>("id"), RequestorId);
        public Task Constraint_Restore([FromBody] JObject body) => ConstraintData.RestoreWP_Constraint(body.Arg<long>("id"), RequestorId);
        public Task<IEnumerable<WP_Constraint>> Constraint_Update([FromBody] JObject body) => ConstraintData.UpdateWP_Constraints(body.Arg<WP_Constraint[]>("items"), RequestorId);

        /// <summary>
        /// Sends the HTML content for the receipt in receiptId and returns nothing.
        /// </summary>
        public Task EmailConfirmations([FromBody] JObject body) => StudentData.EmailConfirmations(body.Arg<int>("receiptId"), body.Arg<HtmlPackage>("content"), RequestorId);
        /// <summary>
        /// Returns the changes for one student code in one file between startDate and endDate, both
        /// read as DateTime from the body.
        /// </summary>
        public Task<IEnumerable<CM_GetFileChanges>> GetCourseChanges([FromBody] JObject body) => TimetableFileData.GetCourseChanges(body.Arg<int>("fileId"), body.Arg<string>("studentCode"), body.Arg<DateTime>("startDate"), body.Arg<DateTime>("endDate"), RequestorId);

        public Task<IEnumerable<WP_Line>> Line_Add([FromBody] JObject body) => LineData.AddWP_Lines(body.Arg<WP_Line[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);
        public Task<int> Line_Count([FromBody] JObject body) => LineData.GetWP_LineCount(body.Arg<int>("fileId"), RequestorId);
        public Task Line_Delete([FromBody] JObject body) => LineData.DeleteWP_Line(body.Arg<long>("id"), RequestorId);
        public Task<WP_Line> Line_Get([FromBody] JObject body) => LineData.GetWP_Line(body.Arg<int>("itemId"), RequestorId);
        public Task<IEnumerable<WP_Line>> Line_List([FromBody] JObject body) => LineData.GetWP_Line_List(body.Arg<int>("fileId"), true, RequestorId);
        public WP_Line Line_New([FromBody] JObject body) => LineData.GetNewWP_Line(body.Arg<int>("fileId"), body.Arg<string>("name"), RequestorId);
        public Task Line_Recycle([FromBody] JObject body) => LineData.RecycleWP_Line(body.Arg<long>("id"), RequestorId);
        public Task Line_Restore([FromBody] JObject body) => LineData.RestoreWP_Line(body.Arg<long>("id"), RequestorId);
        public Task<IEnumerable<WP_Line>> Line_Update([FromBody] JObject body) => LineData.UpdateWP_Lines(body.Arg<WP_Line[]>("items"), RequestorId);

        /// <summary>
        /// Student files are the WP files in CourseManager mode: Count, List and ListLight all pass
        /// that mode along with the school, requester and AuthenticationId.
        /// </summary>
        public Task<int> StudentFile_Count() => FileData.GetWP_FileCount(SchoolId, WP_File.FileMode.CourseManager, RequestorId, AuthenticationId);
        /// <summary>
        /// Reads the file id as an int under id, unlike the long item ids.
        /// </summary>
        public Task StudentFile_Delete([FromBody] JObject body) => FileData.DeleteWP_File(body.Arg<int>("id"), RequestorId);
        /// <summary>
        /// The built file comes back as bytes and is returned as a base64 string. The body names
        /// the file as sofId and the options as wP_ExportOptions.
        /// </summary>
        public async Task<string> StudentFile_Export([FromBody] JObject body) => Convert.ToBase64String(await FileData.BuildTIFForSOF(body.Arg<int>("sofId"), SchoolId, RequestorId, body.Arg<WP_ExportOptions>("wP_ExportOptions"), Logger, AuthenticationId));
        public Task<WP_File> StudentFile_Get([FromBody] JObject body) => FileData.GetWP_File(body.Arg<int>("itemId"), RequestorId);
        /// <summary>
        /// Returns the int user ids linked to fileId.
        /// </summary>
        public Task<IEnumerable<int>> StudentFile_GetFileUsers([FromBody] JObject body) => FileData.GetFileUsers(body.Arg<int>("fileId"), RequestorId);
        /// <summary>
        /// Reads sofId rather than fileId, as Export does.
        /// </summary>
        public Task<IEnumerable<ISpreadsheetImportResult>> StudentFile_Import([FromBody] JObject body) => FileData.File_Import(SchoolId, body.Arg<int>("sofId"), null, RequestorId, AuthenticationId, Logger);
        public Task<IEnumerable<WP_File>> StudentFile_List() => FileData.GetCM_File_List(SchoolId, WP_File.FileMode.CourseManager, RequestorId, AuthenticationId);
        public Task<IEnumerable<WP_File>> StudentFile_ListLight() => FileData.GetCM_File_ListLight(SchoolId, WP_File.FileMode.CourseManager, RequestorId, AuthenticationId);
        /// <summary>
        /// Takes the file and the user ids for it, the counterpart of StudentFile_GetFileUsers.
        /// </summary>
        public Task StudentFile_SetFileUsers([FromBody] JObject body) => FileData.SetFileUsers(body.Arg<int>("fileId"), body.Arg<int[]>("userIds"), RequestorId);

        public Task<int> Student_Count([FromBody] JObject body) => StudentData.GetWP_StudentCount(body.Arg<int>("fileId"), RequestorId);
        public Task Student_Delete([FromBody] JObject body) => StudentData.DeleteWP_Student(body.Arg<long>("id"), RequestorId);
        /// <summary>
        /// Reads itemId as a long, unlike the int itemId of the other Get calls.
        /// </summary>
        public Task<WP_Student> Student_Get([FromBody] JObject body) => StudentData.GetWP_Student(body.Arg<long>("itemId"), RequestorId);
        public Task<IEnumerable<WP_Student>> Student_List([FromBody] JObject body) => StudentData.GetWP_Student_List(body.Arg<int>("fileId"), true, RequestorId);
        public Task Student_Recycle([FromBody] JObject body) => StudentData.RecycleWP_Student(body.Arg<long>("id"), RequestorId);
        public Task Student_Restore([FromBody] JObject body) => StudentData.RestoreWP_Student(body.Arg<long>("id"), RequestorId);
        /// <summary>
        /// Passes the session's SchoolId and a false flag along with the students.
        /// </summary>
        public Task<IEnumerable<WP_Student>> Student_Update([FromBody] JObject body) => StudentData.UpdateWP_Students(body.Arg<WP_Student[]>("items"), SchoolId, RequestorId, false);

        public Task<int> Subject_Count([FromBody] JObject body) => SubjectData.GetSubjectCount(body.Arg<int>("fileId"), RequestorId);
        /// <summary>
        /// Delete, Recycle and Restore wrap the one id in a single-element collection because
        /// SubjectData takes several.
        /// </summary>
        public Task Subject_Delete([FromBody] JObject body) => SubjectData.DeleteSubjects([body.Arg<long>("id")], RequestorId);
        public Task<WP_Subject> Subject_Get([FromBody] JObject body) => SubjectData.GetSubject(body.Arg<int>("itemId"), RequestorId);
        /// <summary>
        /// Takes subjectIds and the target fileId.
        /// </summary>
        public Task Subject_Import([FromBody] JObject body) => SubjectData.ImportSubjects(body.Arg<int[]>("subjectIds"), body.Arg<int>("fileId"), RequestorId);
        public Task<IEnumerable<WP_Subject>> Subject_List([FromBody] JObject body) => SubjectData.GetSubjectList(body.Arg<int>("fileId"), RequestorId);
        public WP_Subject Subject_New([FromBody] JObject body) => SubjectData.GetNewWP_Subject(body.Arg<int>("fileId"), body.Arg<string>("code"), RequestorId);
        public Task Subject_Recycle([FromBody] JObject body) => SubjectData.RecycleSubjects([body.Arg<long>("id")], RequestorId);
        public Task Subject_Restore([FromBody] JObject body) => SubjectData.RestoreSubjects([body.Arg<long>("id")], RequestorId);
        public Task<IEnumerable<WP_Subject>> Subject_Update([FromBody] JObject body) => SubjectData.UpdateSubjects(body.Arg<WP_Subject[]>("items"), SchoolId, RequestorId);

        /// <summary>
        /// Timetable files go through the CourseManager FileData under the TimetableFileData alias,
        /// which is a different class from the bare FileData used for student files. Count and List
        /// here take the school but no file mode.
        /// </summary>
        public Task<int> TimetableFile_Count() => TimetableFileData.GetCM_FileCount(SchoolId, RequestorId);
        public Task TimetableFile_Delete([FromBody] JObject body) => TimetableFileData.DeleteCM_File(body.Arg<int>("id"), RequestorId);
        public Task<CM_File> TimetableFile_Get([FromBody] JObject body) => TimetableFileData.GetCM_File(body.Arg<int>("itemId"), RequestorId);
        /// <summary>
        /// Timetable imports read tdfId where student file imports read sofId, and they pass no
        /// null argument.
        /// </summary>
        public Task<IEnumerable<ISpreadsheetImportResult>> TimetableFile_Import([FromBody] JObject body) => TimetableFileData.File_Import(SchoolId, body.Arg<int>("tdfId"), RequestorId, AuthenticationId, Logger);
        /// <summary>
        /// The flag is always true here, as in the WP List calls.
        /// </summary>
        public Task<IEnumerable<CM_File>> TimetableFile_List() => TimetableFileData.GetCM_File_List(SchoolId, true, RequestorId);
    }
}
