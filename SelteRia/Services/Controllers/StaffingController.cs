/*
 * Forwards staffing actions to ClassData, ConstraintData, FacultyData, FileData, SubjectData,
 * TeacherData and YearLevelData, in one block of actions per item type. Every block has the same
 * shape: Add takes "items" with the "fileId" they join, Count and List take "fileId", Get reads
 * "itemId", and Delete, Recycle and Restore read "id". The New actions return an item
 * synchronously, built from a code or name. Files themselves are counted, listed and added by
 * SchoolId, while the other item types are reached through their file id.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business.Staffing;
using SelteRia.Model.Staffing;

namespace SelteRia.Services
{
    /// <summary>
    /// The staffing files with their classes, constraints, faculties, subjects, teachers and year levels (001 StaffingClient).
    /// Lists are of the items not recycled; files are the caller's school's.
    /// </summary>
    public class StaffingController : ServiceController
    {
        /// <summary>
        /// Class_Add passes the body's file id with the items. No SchoolId is involved, unlike
        /// Subject_Add and Teacher_Add.
        /// </summary>
        public Task<IEnumerable<ST_Class>> Class_Add([FromBody] JObject body) => ClassData.AddST_Classes(body.Arg<ST_Class[]>("items"), body.Arg<int>("fileId"), RequestorId);
        public Task<int> Class_Count([FromBody] JObject body) => ClassData.GetST_ClassCount(body.Arg<int>("fileId"), RequestorId);
        public Task Class_Delete([FromBody] JObject body) => ClassData.DeleteST_Class(body.Arg<int>("id"), RequestorId);
        /// <summary>
        /// The key here is "itemId", whereas Class_Delete, Class_Recycle and Class_Restore read
        /// "id". The same split holds in every block of this controller.
        /// </summary>
        public Task<ST_Class> Class_Get([FromBody] JObject body) => ClassData.GetST_Class(body.Arg<int>("itemId"), RequestorId);
        /// <summary>
        /// Every List action in this controller passes true to its data method; that flag is what
        /// limits the listing.
        /// </summary>
        public Task<IEnumerable<ST_Class>> Class_List([FromBody] JObject body) => ClassData.GetST_Class_List(body.Arg<int>("fileId"), true, RequestorId);
        /// <summary>
        /// Class_New returns an ST_Class directly rather than a Task. It takes only the "code" and
        /// no file id.
        /// </summary>
        public ST_Class Class_New([FromBody] JObject body) => ClassData.GetNewST_Class(body.Arg<string>("code"), RequestorId);
        public Task Class_Recycle([FromBody] JObject body) => ClassData.RecycleST_Class(body.Arg<int>("id"), RequestorId);
        public Task Class_Restore([FromBody] JObject body) => ClassData.RestoreST_Class(body.Arg<int>("id"), RequestorId);
        public Task<IEnumerable<ST_Class>> Class_Update([FromBody] JObject body) => ClassData.UpdateST_Classes(body.Arg<ST_Class[]>("items"), RequestorId);

        public Task<IEnumerable<ST_Constraint>> Constraint_Add([FromBody] JObject body) => ConstraintData.AddST_Constraints(body.Arg<ST_Constraint[]>("items"), body.Arg<int>("fileId"), RequestorId);
        public Task<int> Constraint_Count([FromBody] JObject body) => ConstraintData.GetST_ConstraintCount(body.Arg<int>("fileId"), RequestorId);
        public Task Constraint_Delete([FromBody] JObject body) => ConstraintData.DeleteST_Constraint(body.Arg<int>("id"), RequestorId);
        /// <summary>
        /// Deletes the constraints of one ConstriantType within a file, rather than one constraint
        /// by id as Constraint_Delete does.
        /// </summary>
        public Task Constraint_DeleteForType([FromBody] JObject body) => ConstraintData.DeleteST_Constraints(body.Arg<ST_Constraint.ConstriantType>("type"), body.Arg<int>("fileId"), RequestorId);
        public Task<ST_Constraint> Constraint_Get([FromBody] JObject body) => ConstraintData.GetST_Constraint(body.Arg<int>("itemId"), RequestorId);
        /// <summary>
        /// Reads two file ids, "fileId" and "currentFileId", plus a ConstriantType, and passes them
        /// in that order to CopyST_Constraint. The int it returns goes back to the client.
        /// </summary>
        public Task<int> Constraint_Import([FromBody] JObject body) => ConstraintData.CopyST_Constraint(body.Arg<int>("fileId"), body.Arg<int>("currentFileId"), body.Arg<ST_Constraint.ConstriantType>("type"), RequestorId);
        public Task<IEnumerable<ST_Constraint>> Constraint_List([FromBody] JObject body) => ConstraintData.GetST_Constraint_List(body.Arg<int>("fileId"), true, RequestorId);
        /// <summary>
        /// Constraint_New is built from a "name" rather than a code. Its class and split parts come
        /// from Constraint_NewClass, given a "code", and Constraint_NewSplit, given a decimal
        /// "split".
        /// </summary>
        public ST_Constraint Constraint_New([FromBody] JObject body) => ConstraintData.GetNewST_Constraint(body.Arg<string>("name"), RequestorId);
        public ConstraintClass Constraint_NewClass([FromBody] JObject body) => ConstraintData.GetNewST_ConstraintClass(body.Arg<string>("code"), RequestorId);
        public ConstraintSplit Constraint_NewSplit([FromBody] JObject body) => ConstraintData.GetNewST_ConstraintSplit(body.Arg<decimal>("split"), RequestorId);
        public Task Constraint_Recycle([FromBody] JObject body) => ConstraintData.RecycleST_Constraint(body.Arg<int>("id"), RequestorId);
        public Task Constraint_Restore([FromBody] JObject body) => ConstraintData.RestoreST_Constraint(body.Arg<int>("id"), RequestorId);
        public Task<IEnumerable<ST_Constraint>> Constraint_Update([FromBody] JObject body) => ConstraintData.UpdateST_Constraints(body.Arg<ST_Constraint[]>("items"), RequestorId);
        /// <summary>
        /// Only a file id is sent; no items or type are involved.
        /// </summary>
        public Task ConvertST_Constraint([FromBody] JObject body) => ConstraintData.ConvertST_Constraint(body.Arg<int>("fileId"), RequestorId);
        /// <summary>
        /// Same call shape as Constraint_List, with a ConstriantType added and the same true flag.
        /// </summary>
        public Task<IEnumerable<ST_Constraint>> GetST_Constraint_ListForType([FromBody] JObject body) => ConstraintData.GetST_Constraint_ListForType(body.Arg<int>("fileId"), body.Arg<ST_Constraint.ConstriantType>("type"), true, RequestorId);

        public Task<IEnumerable<ST_Faculty>> Faculty_Add([FromBody] JObject body) => FacultyData.AddST_Faculties(body.Arg<ST_Faculty[]>("items"), body.Arg<int>("fileId"), RequestorId);
        public Task<int> Faculty_Count([FromBody] JObject body) => FacultyData.GetST_FacultyCount(body.Arg<int>("fileId"), RequestorId);
        public Task Faculty_Delete([FromBody] JObject body) => FacultyData.DeleteST_Faculty(body.Arg<int>("id"), RequestorId);
        public Task<ST_Faculty> Faculty_Get([FromBody] JObject body) => FacultyData.GetST_Faculty(body.Arg<int>("itemId"), RequestorId);
        public Task<IEnumerable<ST_Faculty>> Faculty_List([FromBody] JObject body) => FacultyData.GetST_Faculty_List(body.Arg<int>("fileId"), true, RequestorId);
        public ST_Faculty Faculty_New([FromBody] JObject body) => FacultyData.GetNewST_Faculty(body.Arg<string>("code"), RequestorId);
        public Task Faculty_Recycle([FromBody] JObject body) => FacultyData.RecycleST_Faculty(body.Arg<int>("id"), RequestorId);
        public Task Faculty_Restore([FromBody] JObject body) => FacultyData.RestoreST_Faculty(body.Arg<int>("id"), RequestorId);
        public Task<IEnumerable<ST_Faculty>> Faculty_Update([FromBody] JObject body) => FacultyData.UpdateST_Faculties(body.Arg<ST_Faculty[]>("items"), RequestorId);

        /// <summary>
        /// Files are added against SchoolId. The two null arguments sit in the same positions that
        /// File_Update fills with null, ahead of RequestorId.
        /// </summary>
        public Task<IEnumerable<ST_File>> File_Add([FromBody] JObject body) => FileData.AddST_Files(body.Arg<ST_File[]>("items"), SchoolId, null, null, RequestorId);
        /// <summary>
        /// Returns the ST_Bundle that FileData.File_Bundle builds for one "fileId".
        /// </summary>
        public Task<ST_Bundle> File_Bundle([FromBody] JObject body) => FileData.File_Bundle(body.Arg<int>("fileId"), RequestorId);
        /// <summary>
        /// CopyFile is called on a new FileData instance, not statically like the other file
        /// actions. The new "name" is passed with the source file id, and the int result is
        /// returned to the client.
        /// </summary>
        public Task<int> File_Copy([FromBody] JObject body) => new FileData().CopyFile(body.Arg<int>("fileId"), body.Arg<string>("name"), RequestorId);
        public Task<int> File_Count() => FileData.GetST_FileCount(SchoolId, RequestorId);
        public Task File_Delete([FromBody] JObject body) => FileData.DeleteST_File(body.Arg<int>("id"), RequestorId);
        /// <summary>
        /// The exported data is awaited, copied with ToArray and encoded with
        /// Convert.ToBase64String, so the JSON response carries the bytes as text that the client
        /// must decode. Logger and AuthenticationId are passed with the file and "sofId".
        /// </summary>
        public async Task<string> File_ExportSO([FromBody] JObject body) => Convert.ToBase64String((await FileData.File_ExportSO(body.Arg<int>("fileId"), body.Arg<int>("sofId"), RequestorId, AuthenticationId, Logger)).ToArray());
        public Task<ST_File> File_Get([FromBody] JObject body) => FileData.GetST_File(body.Arg<int>("itemId"), RequestorId);
        /// <summary>
        /// ImportSOF passes Logger as well as AuthenticationId, while File_ImportST passes
        /// AuthenticationId only. Both take SchoolId, "fileId" and ST_ImportOptions and return an
        /// ST_ImportLog.
        /// </summary>
        public Task<ST_ImportLog> File_ImportSOF([FromBody] JObject body) => FileData.File_ImportSOF(SchoolId, body.Arg<int>("fileId"), body.Arg<ST_ImportOptions>("options"), RequestorId, AuthenticationId, Logger);
        public Task<ST_ImportLog> File_ImportST([FromBody] JObject body) => FileData.File_ImportST(SchoolId, body.Arg<int>("fileId"), body.Arg<ST_ImportOptions>("options"), RequestorId, AuthenticationId);
        public Task<IEnumerable<ST_File>> File_List() => FileData.GetST_File_List(SchoolId, true, RequestorId);
        public ST_File File_New([FromBody] JObject body) => FileData.GetNewST_File(body.Arg<string>("code"), RequestorId);
        public Task File_Recycle([FromBody] JObject body) => FileData.RecycleST_File(body.Arg<int>("id"), RequestorId);
        /// <summary>
        /// Resets the generated flags of one file, passing SchoolId with the file id.
        /// </summary>
        public Task File_ResetGenerated([FromBody] JObject body) => FileData.File_ResetGeneratedFlags(SchoolId, body.Arg<int>("fileId"), RequestorId);
        public Task File_Restore([FromBody] JObject body) => FileData.RestoreST_File(body.Arg<int>("id"), RequestorId);
        public Task<IEnumerable<ST_File>> File_Update([FromBody] JObject body) => FileData.UpdateST_Files(body.Arg<ST_File[]>("items"), null, null, RequestorId);

        /// <summary>
        /// The Subject and Teacher actions pass SchoolId first, before the items, unlike Class,
        /// Faculty and YearLevel, which pass no SchoolId. The order update sends the items back
        /// through their own SubjectData method, not through Subject_Update.
        /// </summary>
        public Task<IEnumerable<ST_Subject>> SubjectOrder_Update([FromBody] JObject body) => SubjectData.UpdateST_SubjectOrders(SchoolId, body.Arg<ST_Subject[]>("items"), RequestorId);
        public Task<IEnumerable<ST_Subject>> Subject_Add([FromBody] JObject body) => SubjectData.AddST_Subjects(SchoolId, body.Arg<ST_Subject[]>("items"), body.Arg<int>("fileId"), RequestorId);
        public Task<int> Subject_Count([FromBody] JObject body) => SubjectData.GetST_SubjectCount(body.Arg<int>("fileId"), RequestorId);
        public Task Subject_Delete([FromBody] JObject body) => SubjectData.DeleteST_Subject(body.Arg<int>("id"), RequestorId);
        public Task<ST_Subject> Subject_Get([FromBody] JObject body) => SubjectData.GetST_Subject(body.Arg<int>("itemId"), RequestorId);
        public Task<IEnumerable<ST_Subject>> Subject_List([FromBody] JObject body) => SubjectData.GetST_Subject_List(body.Arg<int>("fileId"), true, RequestorId);
        public ST_Subject Subject_New([FromBody] JObject body) => SubjectData.GetNewST_Subject(body.Arg<string>("code"), RequestorId);
        /// <summary>
        /// Builds an ST_SubjectFaculty from a "code"; Teacher_NewFaculty does the same for
        /// ST_TeacherFaculty.
        /// </summary>
        public ST_SubjectFaculty Subject_NewFaculty([FromBody] JObject body) => SubjectData.GetNewST_SubjectFaculty(body.Arg<string>("code"), RequestorId);
        public Task Subject_Recycle([FromBody] JObject body) => SubjectData.RecycleST_Subject(body.Arg<int>("id"), RequestorId);
        public Task Subject_Restore([FromBody] JObject body) => SubjectData.RestoreST_Subject(body.Arg<int>("id"), RequestorId);
        public Task<IEnumerable<ST_Subject>> Subject_Update([FromBody] JObject body) => SubjectData.UpdateST_Subjects(SchoolId, body.Arg<ST_Subject[]>("items"), RequestorId);

        /// <summary>
        /// The teacher order update mirrors SubjectOrder_Update: SchoolId, then the items, then
        /// RequestorId.
        /// </summary>
        public Task<IEnumerable<ST_Teacher>> TeacherOrder_Update([FromBody] JObject body) => TeacherData.UpdateST_TeacherOrders(SchoolId, body.Arg<ST_Teacher[]>("items"), RequestorId);
        public Task<IEnumerable<ST_Teacher>> Teacher_Add([FromBody] JObject body) => TeacherData.AddST_Teachers(SchoolId, body.Arg<ST_Teacher[]>("items"), body.Arg<int>("fileId"), RequestorId);
        public Task<int> Teacher_Count([FromBody] JObject body) => TeacherData.GetST_TeacherCount(body.Arg<int>("fileId"), RequestorId);
        public Task Teacher_Delete([FromBody] JObject body) => TeacherData.DeleteST_Teacher(body.Arg<int>("id"), RequestorId);
        public Task<ST_Teacher> Teacher_Get([FromBody] JObject body) => TeacherData.GetST_Teacher(body.Arg<int>("itemId"), RequestorId);
        public Task<IEnumerable<ST_Teacher>> Teacher_List([FromBody] JObject body) => TeacherData.GetST_Teacher_List(body.Arg<int>("fileId"), true, RequestorId);
        public ST_Teacher Teacher_New([FromBody] JObject body) => TeacherData.GetNewST_Teacher(body.Arg<string>("code"), RequestorId);
        public ST_TeacherFaculty Teacher_NewFaculty([FromBody] JObject body) => TeacherData.GetNewST_TeacherFaculty(body.Arg<string>("code"), RequestorId);
        public Task Teacher_Recycle([FromBody] JObject body) => TeacherData.RecycleST_Teacher(body.Arg<int>("id"), RequestorId);
        /// <summary>
        /// Only the ID of each sent teacher reaches RemoveAllStaffing, and their other fields are
        /// ignored. Select is lazy, so the IDs are projected as RemoveAllStaffing enumerates them.
        /// </summary>
        public Task Teacher_RemoveAllStaffing([FromBody] JObject body) => TeacherData.RemoveAllStaffing(body.Arg<int>("fileId"), body.Arg<ST_Teacher[]>("items").Select(a => a.ID), SchoolId, RequestorId);
        public Task Teacher_Restore([FromBody] JObject body) => TeacherData.RestoreST_Teacher(body.Arg<int>("id"), RequestorId);
        public Task<IEnumerable<ST_Teacher>> Teacher_Update([FromBody] JObject body) => TeacherData.UpdateST_Teachers(SchoolId, body.Arg<ST_Teacher[]>("items"), RequestorId);

        public Task<IEnumerable<ST_YearLevel>> YearLevel_Add([FromBody] JObject body) => YearLevelData.AddST_YearLevels(body.Arg<ST_YearLevel[]>("items"), body.Arg<int>("fileId"), RequestorId);
        public Task<int> YearLevel_Count([FromBody] JObject body) => YearLevelData.GetST_YearLevelCount(body.Arg<int>("fileId"), RequestorId);
        public Task YearLevel_Delete([FromBody] JObject body) => YearLevelData.DeleteST_YearLevel(body.Arg<int>("id"), RequestorId);
        public Task<ST_YearLevel> YearLevel_Get([FromBody] JObject body) => YearLevelData.GetST_YearLevel(body.Arg<int>("itemId"), RequestorId);
        public Task<IEnumerable<ST_YearLevel>> YearLevel_List([FromBody] JObject body) => YearLevelData.GetST_YearLevel_List(body.Arg<int>("fileId"), true, RequestorId);
        public ST_YearLevel YearLevel_New([FromBody] JObject body) => YearLevelData.GetNewST_YearLevel(body.Arg<string>("code"), RequestorId);
        /// <summary>
        /// Year level ids for Recycle and Restore are read as long, while YearLevel_Delete reads an
        /// int.
        /// </summary>
        public Task YearLevel_Recycle([FromBody] JObject body) => YearLevelData.RecycleST_YearLevel(body.Arg<long>("id"), RequestorId);
        public Task YearLevel_Restore([FromBody] JObject body) => YearLevelData.RestoreST_YearLevel(body.Arg<long>("id"), RequestorId);
        public Task<IEnumerable<ST_YearLevel>> YearLevel_Update([FromBody] JObject body) => YearLevelData.UpdateST_YearLevels(body.Arg<ST_YearLevel[]>("items"), RequestorId);
    }
}
