/*
 * Edits the contents of timetable files, one group of actions per kind of item, each group sending
 * its calls to its own data class. Most groups share one shape: Add reads an "items" array and
 * "fileId", List reads "fileId", Get an int "itemId", Delete a long "id", New a string "code", and
 * Update the "items" array. New actions return the built object directly rather than a Task;
 * Subject_New is the one exception. The files themselves are handled by the File_ actions, which
 * also recycle and restore. Every call adds RequestorId from ServiceController, and nothing is
 * kept between calls.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business.Timetabling;
using SelteRia.Model.Timetabling;

namespace SelteRia.Services
{
    /// <summary>
    /// SchoolId and RequestorId come from the ServiceController base, not from the JSON body.
    /// </summary>
    public class TimetablesDevelopmentController : ServiceController
    {
        /// <summary>
        /// Adds every item in "items" to the file given by "fileId"; SchoolId is passed too, as in
        /// most _Add actions.
        /// </summary>
        public Task<IEnumerable<TT_Field>> AdditionalField_Add([FromBody] JObject body) =>
            FieldData.AddTT_Fields(body.Arg<TT_Field[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// Returns only the number of additional fields in the file named by "fileId".
        /// </summary>
        public Task<int> AdditionalField_Count([FromBody] JObject body) => FieldData.GetTT_FieldCount(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// The int "type" goes in before "fileId"; the result is TT_FieldData rows, not the
        /// TT_Field definitions that AdditionalField_List returns.
        /// </summary>
        public Task<IEnumerable<TT_FieldData>> AdditionalField_Data([FromBody] JObject body) =>
            FieldData.GetTT_FieldData(body.Arg<int>("type"), body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// Field ids are read as a long under "id", while AdditionalField_Get reads an int
        /// "itemId".
        /// </summary>
        public Task AdditionalField_Delete([FromBody] JObject body) => FieldData.DeleteTT_Field(body.Arg<long>("id"), RequestorId);

        /// <summary>
        /// The nullable return type means the response can be null when no field matches.
        /// </summary>
        public Task<TT_Field?> AdditionalField_Get([FromBody] JObject body) => FieldData.GetTT_Field(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Loads the field definitions of one file; AdditionalField_Count gives just their number.
        /// </summary>
        public Task<IEnumerable<TT_Field>> AdditionalField_List([FromBody] JObject body) => FieldData.GetTT_Field_List(body.Arg<int>("fileId"), RequestorId);

        // The new field takes no code: the client's code is not read.
        public TT_Field AdditionalField_New([FromBody] JObject body) => FieldData.GetNewTT_Field(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// Passes "fileId" with the items, unlike the other item _Update actions, which send only
        /// the items and RequestorId.
        /// </summary>
        public Task<IEnumerable<TT_Field>> AdditionalField_Update([FromBody] JObject body) =>
            FieldData.UpdateTT_Fields(body.Arg<TT_Field[]>("items"), body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// Saves values from the "data" key rather than "items" and reads no file id.
        /// </summary>
        public Task<IEnumerable<TT_FieldData>> AdditionalField_UpdateData([FromBody] JObject body) =>
            FieldData.UpdateTT_FieldData(body.Arg<TT_FieldData[]>("data"), RequestorId);

        /// <summary>
        /// The Class_ group sets the pattern that the following groups up to YearLevel_ repeat; Add
        /// carries SchoolId along with "fileId".
        /// </summary>
        public Task<IEnumerable<TT_Class>> Class_Add([FromBody] JObject body) =>
            ClassData.AddTT_Classes(body.Arg<TT_Class[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// Removes one class per call, identified by a long "id".
        /// </summary>
        public Task Class_Delete([FromBody] JObject body) => ClassData.DeleteTT_Class(body.Arg<long>("id"), RequestorId);

        /// <summary>
        /// Reads the class by an int "itemId", a different key and type from Class_Delete.
        /// </summary>
        public Task<TT_Class> Class_Get([FromBody] JObject body) => ClassData.GetTT_Class(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Every class of the file given by "fileId".
        /// </summary>
        public Task<IEnumerable<TT_Class>> Class_List([FromBody] JObject body) => ClassData.GetTT_Class_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// Built synchronously from "code", so the response is the object itself, not a Task.
        /// </summary>
        public TT_Class Class_New([FromBody] JObject body) => ClassData.GetNewTT_Class(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// No "fileId" is read: only the items and RequestorId reach UpdateTT_Classes.
        /// </summary>
        public Task<IEnumerable<TT_Class>> Class_Update([FromBody] JObject body) => ClassData.UpdateTT_Classes(body.Arg<TT_Class[]>("items"), RequestorId);

        /// <summary>
        /// Same shape as Class_Add, sent to CourseData.
        /// </summary>
        public Task<IEnumerable<TT_Course>> Course_Add([FromBody] JObject body) =>
            CourseData.AddTT_Courses(body.Arg<TT_Course[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// One course per call, by long "id".
        /// </summary>
        public Task Course_Delete([FromBody] JObject body) => CourseData.DeleteTT_Course(body.Arg<long>("id"), RequestorId);

        /// <summary>
        /// One course by int "itemId".
        /// </summary>
        public Task<TT_Course> Course_Get([FromBody] JObject body) => CourseData.GetTT_Course(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// All courses of the file in "fileId".
        /// </summary>
        public Task<IEnumerable<TT_Course>> Course_List([FromBody] JObject body) => CourseData.GetTT_Course_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// New course object from "code", returned without awaiting.
        /// </summary>
        public TT_Course Course_New([FromBody] JObject body) => CourseData.GetNewTT_Course(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Updates the posted courses without a file id.
        /// </summary>
        public Task<IEnumerable<TT_Course>> Course_Update([FromBody] JObject body) => CourseData.UpdateTT_Courses(body.Arg<TT_Course[]>("items"), RequestorId);

        /// <summary>
        /// Days of a file are added with "fileId" and SchoolId.
        /// </summary>
        public Task<IEnumerable<TT_Day>> Day_Add([FromBody] JObject body) =>
            DayData.AddTT_Days(body.Arg<TT_Day[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// Deletes one day by long "id".
        /// </summary>
        public Task Day_Delete([FromBody] JObject body) => DayData.DeleteTT_Day(body.Arg<long>("id"), RequestorId);

        public Task<TT_Day> Day_Get([FromBody] JObject body) => DayData.GetTT_Day(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Goes to GetTT_Days_List, keyed only by "fileId".
        /// </summary>
        public Task<IEnumerable<TT_Day>> Day_List([FromBody] JObject body) => DayData.GetTT_Days_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// Synchronous, from "code".
        /// </summary>
        public TT_Day Day_New([FromBody] JObject body) => DayData.GetNewTT_Day(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Updates the posted days; no file id.
        /// </summary>
        public Task<IEnumerable<TT_Day>> Day_Update([FromBody] JObject body) => DayData.UpdateTT_Days(body.Arg<TT_Day[]>("items"), RequestorId);

        /// <summary>
        /// Faculties are added to the file in "fileId" under SchoolId.
        /// </summary>
        public Task<IEnumerable<TT_Faculty>> Faculty_Add([FromBody] JObject body) =>
            FacultyData.AddTT_Faculties(body.Arg<TT_Faculty[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// One faculty per call, by long "id".
        /// </summary>
        public Task Faculty_Delete([FromBody] JObject body) => FacultyData.DeleteTT_Faculty(body.Arg<long>("id"), RequestorId);

        public Task<TT_Faculty> Faculty_Get([FromBody] JObject body) => FacultyData.GetTT_Faculty(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Faculties of one file, from GetTT_Faculties_List.
        /// </summary>
        public Task<IEnumerable<TT_Faculty>> Faculty_List([FromBody] JObject body) => FacultyData.GetTT_Faculties_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// Builds a faculty from "code" synchronously.
        /// </summary>
        public TT_Faculty Faculty_New([FromBody] JObject body) => FacultyData.GetNewTT_Faculty(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Sends the faculty array to UpdateTT_Faculties.
        /// </summary>
        public Task<IEnumerable<TT_Faculty>> Faculty_Update([FromBody] JObject body) => FacultyData.UpdateTT_Faculties(body.Arg<TT_Faculty[]>("items"), RequestorId);

        /// <summary>
        /// Meetings are added with "fileId" and SchoolId like the other _Add actions.
        /// </summary>
        public Task<IEnumerable<TT_Meeting>> Meeting_Add([FromBody] JObject body) =>
            MeetingData.AddTT_Meetings(body.Arg<TT_Meeting[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// Removes one meeting by long "id".
        /// </summary>
        public Task Meeting_Delete([FromBody] JObject body) => MeetingData.DeleteTT_Meeting(body.Arg<long>("id"), RequestorId);

        public Task<TT_Meeting> Meeting_Get([FromBody] JObject body) => MeetingData.GetTT_Meeting(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Lists meetings for "fileId".
        /// </summary>
        public Task<IEnumerable<TT_Meeting>> Meeting_List([FromBody] JObject body) => MeetingData.GetTT_Meeting_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// New meeting from "code", no Task.
        /// </summary>
        public TT_Meeting Meeting_New([FromBody] JObject body) => MeetingData.GetNewTT_Meeting(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Updates the posted meetings without a file id.
        /// </summary>
        public Task<IEnumerable<TT_Meeting>> Meeting_Update([FromBody] JObject body) => MeetingData.UpdateTT_Meetings(body.Arg<TT_Meeting[]>("items"), RequestorId);

        /// <summary>
        /// Multi-roll class groups follow the same Add signature with "fileId" and SchoolId.
        /// </summary>
        public Task<IEnumerable<TT_MultiRollClassGroup>> MultiRollClassGroup_Add([FromBody] JObject body) =>
            MultiRollClassGroupData.AddTT_MultiRollClassGroups(body.Arg<TT_MultiRollClassGroup[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// Deletes one group by long "id".
        /// </summary>
        public Task MultiRollClassGroup_Delete([FromBody] JObject body) => MultiRollClassGroupData.DeleteTT_MultiRollClassGroup(body.Arg<long>("id"), RequestorId);

        /// <summary>
        /// Reads one group by int "itemId".
        /// </summary>
        public Task<TT_MultiRollClassGroup> MultiRollClassGroup_Get([FromBody] JObject body) => MultiRollClassGroupData.GetTT_MultiRollClassGroup(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// All multi-roll class groups of one file.
        /// </summary>
        public Task<IEnumerable<TT_MultiRollClassGroup>> MultiRollClassGroup_List([FromBody] JObject body) => MultiRollClassGroupData.GetTT_MultiRollClassGroup_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// Synchronous new group from "code".
        /// </summary>
        public TT_MultiRollClassGroup MultiRollClassGroup_New([FromBody] JObject body) => MultiRollClassGroupData.GetNewTT_MultiRollClassGroup(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Updates the posted groups; no file id.
        /// </summary>
        public Task<IEnumerable<TT_MultiRollClassGroup>> MultiRollClassGroup_Update([FromBody] JObject body) => MultiRollClassGroupData.UpdateTT_MultiRollClassGroups(body.Arg<TT_MultiRollClassGroup[]>("items"), RequestorId);

        /// <summary>
        /// Periods are added to the file in "fileId" with SchoolId.
        /// </summary>
        public Task<IEnumerable<TT_Period>> Period_Add([FromBody] JObject body) =>
            PeriodData.AddTT_Periods(body.Arg<TT_Period[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// One period per call by long "id".
        /// </summary>
        public Task Period_Delete([FromBody] JObject body) => PeriodData.DeleteTT_Period(body.Arg<long>("id"), RequestorId);

        public Task<TT_Period> Period_Get([FromBody] JObject body) => PeriodData.GetTT_Period(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Goes to GetTT_Periods_List for "fileId".
        /// </summary>
        public Task<IEnumerable<TT_Period>> Period_List([FromBody] JObject body) => PeriodData.GetTT_Periods_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// New period from "code", returned directly.
        /// </summary>
        public TT_Period Period_New([FromBody] JObject body) => PeriodData.GetNewTT_Period(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Updates the posted periods.
        /// </summary>
        public Task<IEnumerable<TT_Period>> Period_Update([FromBody] JObject body) => PeriodData.UpdateTT_Periods(body.Arg<TT_Period[]>("items"), RequestorId);

        /// <summary>
        /// Roll class groups added with "fileId" and SchoolId.
        /// </summary>
        public Task<IEnumerable<TT_RollClassGroup>> RollClassGroup_Add([FromBody] JObject body) =>
            RollClassGroupData.AddTT_RollClassGroups(body.Arg<TT_RollClassGroup[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// Deletes one roll class group by long "id".
        /// </summary>
        public Task RollClassGroup_Delete([FromBody] JObject body) => RollClassGroupData.DeleteTT_RollClassGroup(body.Arg<long>("id"), RequestorId);

        public Task<TT_RollClassGroup> RollClassGroup_Get([FromBody] JObject body) => RollClassGroupData.GetTT_RollClassGroup(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Roll class groups of one file.
        /// </summary>
        public Task<IEnumerable<TT_RollClassGroup>> RollClassGroup_List([FromBody] JObject body) => RollClassGroupData.GetTT_RollClassGroup_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// Synchronous new roll class group from "code".
        /// </summary>
        public TT_RollClassGroup RollClassGroup_New([FromBody] JObject body) => RollClassGroupData.GetNewTT_RollClassGroup(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Updates the posted roll class groups; no file id.
        /// </summary>
        public Task<IEnumerable<TT_RollClassGroup>> RollClassGroup_Update([FromBody] JObject body) => RollClassGroupData.UpdateTT_RollClassGroups(body.Arg<TT_RollClassGroup[]>("items"), RequestorId);

        /// <summary>
        /// Roll classes are added per file with SchoolId.
        /// </summary>
        public Task<IEnumerable<TT_RollClass>> RollClass_Add([FromBody] JObject body) =>
            RollClassData.AddTT_RollClasses(body.Arg<TT_RollClass[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// One roll class per call by long "id".
        /// </summary>
        public Task RollClass_Delete([FromBody] JObject body) => RollClassData.DeleteTT_RollClass(body.Arg<long>("id"), RequestorId);

        public Task<TT_RollClass> RollClass_Get([FromBody] JObject body) => RollClassData.GetTT_RollClass(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Roll classes of the file in "fileId".
        /// </summary>
        public Task<IEnumerable<TT_RollClass>> RollClass_List([FromBody] JObject body) => RollClassData.GetTT_RollClass_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// New roll class from "code".
        /// </summary>
        public TT_RollClass RollClass_New([FromBody] JObject body) => RollClassData.GetNewTT_RollClass(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Updates the posted roll classes.
        /// </summary>
        public Task<IEnumerable<TT_RollClass>> RollClass_Update([FromBody] JObject body) => RollClassData.UpdateTT_RollClasses(body.Arg<TT_RollClass[]>("items"), RequestorId);

        /// <summary>
        /// Settings are added to the file in "fileId" with SchoolId.
        /// </summary>
        public Task<IEnumerable<TT_Setting>> Setting_Add([FromBody] JObject body) =>
            SettingData.AddTT_Settings(body.Arg<TT_Setting[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// Deletes one setting by long "id".
        /// </summary>
        public Task Setting_Delete([FromBody] JObject body) => SettingData.DeleteTT_Setting(body.Arg<long>("id"), RequestorId);

        public Task<TT_Setting> Setting_Get([FromBody] JObject body) => SettingData.GetTT_Setting(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Settings of one file.
        /// </summary>
        public Task<IEnumerable<TT_Setting>> Setting_List([FromBody] JObject body) => SettingData.GetTT_Setting_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// New setting from "code", synchronous.
        /// </summary>
        public TT_Setting Setting_New([FromBody] JObject body) => SettingData.GetNewTT_Setting(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Updates the posted settings without a file id.
        /// </summary>
        public Task<IEnumerable<TT_Setting>> Setting_Update([FromBody] JObject body) => SettingData.UpdateTT_Settings(body.Arg<TT_Setting[]>("items"), RequestorId);

        /// <summary>
        /// Yard-duty areas are added per file with SchoolId.
        /// </summary>
        public Task<IEnumerable<TT_YardDutyArea>> YardDutyArea_Add([FromBody] JObject body) =>
            YardDutyAreaData.AddTT_YardDutyAreas(body.Arg<TT_YardDutyArea[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// One area per call by long "id".
        /// </summary>
        public Task YardDutyArea_Delete([FromBody] JObject body) => YardDutyAreaData.DeleteTT_YardDutyArea(body.Arg<long>("id"), RequestorId);

        public Task<TT_YardDutyArea> YardDutyArea_Get([FromBody] JObject body) => YardDutyAreaData.GetTT_YardDutyArea(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Areas of the file in "fileId".
        /// </summary>
        public Task<IEnumerable<TT_YardDutyArea>> YardDutyArea_List([FromBody] JObject body) => YardDutyAreaData.GetTT_YardDutyArea_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// Synchronous new area from "code".
        /// </summary>
        public TT_YardDutyArea YardDutyArea_New([FromBody] JObject body) => YardDutyAreaData.GetNewTT_YardDutyArea(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Updates the posted areas.
        /// </summary>
        public Task<IEnumerable<TT_YardDutyArea>> YardDutyArea_Update([FromBody] JObject body) => YardDutyAreaData.UpdateTT_YardDutyAreas(body.Arg<TT_YardDutyArea[]>("items"), RequestorId);

        /// <summary>
        /// Year levels are added per file with SchoolId.
        /// </summary>
        public Task<IEnumerable<TT_YearLevel>> YearLevel_Add([FromBody] JObject body) =>
            YearLevelData.AddTT_YearLevels(body.Arg<TT_YearLevel[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// Deletes one year level by long "id".
        /// </summary>
        public Task YearLevel_Delete([FromBody] JObject body) => YearLevelData.DeleteTT_YearLevel(body.Arg<long>("id"), RequestorId);

        public Task<TT_YearLevel> YearLevel_Get([FromBody] JObject body) => YearLevelData.GetTT_YearLevel(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Year levels of one file.
        /// </summary>
        public Task<IEnumerable<TT_YearLevel>> YearLevel_List([FromBody] JObject body) => YearLevelData.GetTT_YearLevel_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// New year level from "code".
        /// </summary>
        public TT_YearLevel YearLevel_New([FromBody] JObject body) => YearLevelData.GetNewTT_YearLevel(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Updates the posted year levels; no file id.
        /// </summary>
        public Task<IEnumerable<TT_YearLevel>> YearLevel_Update([FromBody] JObject body) => YearLevelData.UpdateTT_YearLevels(body.Arg<TT_YearLevel[]>("items"), RequestorId);

        /// <summary>
        /// Separate from the Course_ group above: builds one TT_CourseClashBaseData for the file
        /// given by "fileId".
        /// </summary>
        public Task<TT_CourseClashBaseData> Course_ClashBaseData([FromBody] JObject body) =>
            CourseData.GetTT_CourseClashBaseData(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// No "fileId" is read because the files themselves are being added; SchoolId and two null
        /// arguments go before RequestorId.
        /// </summary>
        public Task<IEnumerable<TT_File>> File_Add([FromBody] JObject body) =>
            FileData.AddTT_Files(body.Arg<TT_File[]>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// File ids are read as an int "id", unlike the long ids of items inside a file.
        /// </summary>
        public Task File_Delete([FromBody] JObject body) => FileData.DeleteTT_File(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// Nullable result: the response can be null when no file matches "itemId".
        /// </summary>
        public Task<TT_File?> File_Get([FromBody] JObject body) => FileData.GetTT_File(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Takes no body; lists files for SchoolId with true as the second argument, as
        /// Subject_List and Teacher_List pass true after their file id.
        /// </summary>
        public Task<IEnumerable<TT_File>> File_List() => FileData.GetTT_File_List(SchoolId, true, RequestorId);

        /// <summary>
        /// New file object from "code", returned synchronously.
        /// </summary>
        public TT_File File_New([FromBody] JObject body) => FileData.GetNewTT_File(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Files, unlike the items they hold, can be recycled; one int "id" per call.
        /// </summary>
        public Task File_Recycle([FromBody] JObject body) => FileData.RecycleTT_File(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// Restores one recycled file by int "id".
        /// </summary>
        public Task File_Restore([FromBody] JObject body) => FileData.RestoreTT_File(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// Passes two nulls before RequestorId and no SchoolId.
        /// </summary>
        public Task<IEnumerable<TT_File>> File_Update([FromBody] JObject body) =>
            FileData.UpdateTT_Files(body.Arg<TT_File[]>("items"), null, null, RequestorId);

        /// <summary>
        /// Unlike most _Add actions, passes no SchoolId: only items, "fileId" and RequestorId.
        /// </summary>
        public Task<IEnumerable<TT_Room>> Room_Add([FromBody] JObject body) =>
            RoomData.AddTT_Rooms(body.Arg<TT_Room[]>("items"), body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// One room per call by long "id".
        /// </summary>
        public Task Room_Delete([FromBody] JObject body) => RoomData.DeleteTT_Room(body.Arg<long>("id"), RequestorId);

        public Task<TT_Room> Room_Get([FromBody] JObject body) => RoomData.GetTT_Room(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Goes to GetTT_Rooms_List for "fileId".
        /// </summary>
        public Task<IEnumerable<TT_Room>> Room_List([FromBody] JObject body) => RoomData.GetTT_Rooms_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// New room from "code", synchronous.
        /// </summary>
        public TT_Room Room_New([FromBody] JObject body) => RoomData.GetNewTT_Room(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Updates the posted rooms.
        /// </summary>
        public Task<IEnumerable<TT_Room>> Room_Update([FromBody] JObject body) =>
            RoomData.UpdateTT_Rooms(body.Arg<TT_Room[]>("items"), RequestorId);

        /// <summary>
        /// Order updates go to UpdateTT_SubjectOrders with SchoolId first, apart from the general
        /// Subject_Update.
        /// </summary>
        public Task<IEnumerable<TT_Subject>> SubjectOrder_Update([FromBody] JObject body) =>
            SubjectData.UpdateTT_SubjectOrders(SchoolId, body.Arg<TT_Subject[]>("items"), RequestorId);

        /// <summary>
        /// Subjects are added per file with SchoolId.
        /// </summary>
        public Task<IEnumerable<TT_Subject>> Subject_Add([FromBody] JObject body) =>
            SubjectData.AddTT_Subjects(body.Arg<TT_Subject[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// One subject per call by long "id".
        /// </summary>
        public Task Subject_Delete([FromBody] JObject body) => SubjectData.DeleteTT_Subject(body.Arg<long>("id"), RequestorId);

        public Task<TT_Subject> Subject_Get([FromBody] JObject body) => SubjectData.GetTT_Subject(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Passes true after "fileId", as Teacher_List does.
        /// </summary>
        public Task<IEnumerable<TT_Subject>> Subject_List([FromBody] JObject body) => SubjectData.GetTT_Subject_List(body.Arg<int>("fileId"), true, RequestorId);

        /// <summary>
        /// The only New action returning a Task, and it reads "fileId" as well as "code".
        /// </summary>
        public Task<TT_Subject> Subject_New([FromBody] JObject body) => SubjectData.GetNewTT_Subject(body.Arg<int>("fileId"), body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Builds a TT_SubjectFaculty from "code" synchronously.
        /// </summary>
        public TT_SubjectFaculty Subject_NewFaculty([FromBody] JObject body) => SubjectData.GetNewTT_SubjectFaculty(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// General subject update; order changes go through SubjectOrder_Update.
        /// </summary>
        public Task<IEnumerable<TT_Subject>> Subject_Update([FromBody] JObject body) => SubjectData.UpdateTT_Subjects(body.Arg<TT_Subject[]>("items"), RequestorId);

        /// <summary>
        /// Mirrors SubjectOrder_Update for teachers, with SchoolId first.
        /// </summary>
        public Task<IEnumerable<TT_Teacher>> TeacherOrder_Update([FromBody] JObject body) =>
            TeacherData.UpdateTT_TeacherOrders(SchoolId, body.Arg<TT_Teacher[]>("items"), RequestorId);

        /// <summary>
        /// Unscheduled teacher duties are handled by SubjectData, not TeacherData; this gives their
        /// count for "fileId".
        /// </summary>
        public Task<int> TeacherUnscheduledDuty_Count([FromBody] JObject body) =>
            SubjectData.GetTT_TeacherUnscheduledDutiesCount(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// Deletes one duty by long "id".
        /// </summary>
        public Task TeacherUnscheduledDuty_Delete([FromBody] JObject body) => SubjectData.DeleteTT_TeacherUnscheduledDuty(body.Arg<long>("id"), RequestorId);

        /// <summary>
        /// Returns TT_Subject items, passing true after "fileId" as Subject_List does.
        /// </summary>
        public Task<IEnumerable<TT_Subject>> TeacherUnscheduledDuty_List([FromBody] JObject body) =>
            SubjectData.GetTT_TeacherUnscheduledDuties_List(body.Arg<int>("fileId"), true, RequestorId);

        /// <summary>
        /// Duties are posted as TT_Subject items under "items".
        /// </summary>
        public Task<IEnumerable<TT_Subject>> TeacherUnscheduledDuty_Update([FromBody] JObject body) =>
            SubjectData.UpdateTT_TeacherUnscheduledDuties(body.Arg<TT_Subject[]>("items"), RequestorId);

        /// <summary>
        /// No SchoolId here, only items, "fileId" and RequestorId.
        /// </summary>
        public Task<IEnumerable<TT_Teacher>> Teacher_Add([FromBody] JObject body) =>
            TeacherData.AddTT_Teachers(body.Arg<TT_Teacher[]>("items"), body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// One teacher per call by long "id".
        /// </summary>
        public Task Teacher_Delete([FromBody] JObject body) => TeacherData.DeleteTT_Teacher(body.Arg<long>("id"), RequestorId);

        /// <summary>
        /// Nullable: the response can be null when no teacher matches.
        /// </summary>
        public Task<TT_Teacher?> Teacher_Get([FromBody] JObject body) => TeacherData.GetTT_Teacher(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Teachers of one file, with true after "fileId".
        /// </summary>
        public Task<IEnumerable<TT_Teacher>> Teacher_List([FromBody] JObject body) => TeacherData.GetTT_Teacher_List(body.Arg<int>("fileId"), true, RequestorId);

        /// <summary>
        /// Reads "fileId" and "code" and returns a nullable object synchronously.
        /// </summary>
        public TT_Teacher? Teacher_New([FromBody] JObject body) => TeacherData.GetNewTT_Teacher(body.Arg<int>("fileId"), body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Nullable TT_TeacherFaculty built from "code".
        /// </summary>
        public TT_TeacherFaculty? Teacher_NewFaculty([FromBody] JObject body) => TeacherData.GetNewTT_TeacherFaculty(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Unlike Subject_Update and the other item updates, passes SchoolId with the items.
        /// </summary>
        public Task<IEnumerable<TT_Teacher>> Teacher_Update([FromBody] JObject body) =>
            TeacherData.UpdateTT_Teachers(body.Arg<TT_Teacher[]>("items"), SchoolId, RequestorId);

        /// <summary>
        /// Yard-duty sessions are added per file with SchoolId.
        /// </summary>
        public Task<IEnumerable<TT_YardDutySession>> YardDutySession_Add([FromBody] JObject body) =>
            YardDutySessionData.AddTT_YardDutySessions(body.Arg<TT_YardDutySession[]>("items"), body.Arg<int>("fileId"), SchoolId, RequestorId);

        /// <summary>
        /// Takes a long array under "ids", so several sessions go in one call, unlike every other
        /// Delete here.
        /// </summary>
        public Task YardDutySession_Delete([FromBody] JObject body) => YardDutySessionData.DeleteTT_YardDutySessions(body.Arg<long[]>("ids"), RequestorId);

        /// <summary>
        /// Nullable result when no session matches "itemId".
        /// </summary>
        public Task<TT_YardDutySession?> YardDutySession_Get([FromBody] JObject body) => YardDutySessionData.GetTT_YardDutySession(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Sessions of the file in "fileId".
        /// </summary>
        public Task<IEnumerable<TT_YardDutySession>> YardDutySession_List([FromBody] JObject body) =>
            YardDutySessionData.GetTT_YardDutySession_List(body.Arg<int>("fileId"), RequestorId);

        /// <summary>
        /// New session from "code", synchronous.
        /// </summary>
        public TT_YardDutySession YardDutySession_New([FromBody] JObject body) => YardDutySessionData.GetNewTT_YardDutySession(body.Arg<string>("code"), RequestorId);

        /// <summary>
        /// Updates the posted sessions; no file id.
        /// </summary>
        public Task<IEnumerable<TT_YardDutySession>> YardDutySession_Update([FromBody] JObject body) =>
            YardDutySessionData.UpdateTT_YardDutySessions(body.Arg<TT_YardDutySession[]>("items"), RequestorId);
    }
}
