using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrataZo.Services
{
    #region Service Data Transfer Objects

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ST_Faculty
    {
        [JsonProperty("id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }

        [JsonProperty("order", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Order { get; set; }

        [JsonProperty("facultyID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int FacultyID { get; set; }

        [JsonProperty("parentID", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? ParentID { get; set; }

        [JsonProperty("fileID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int FileID { get; set; }

        [JsonProperty("createdOn", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset CreatedOn { get; set; }

        [JsonProperty("createdBy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }

        [JsonProperty("editedOn", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset EditedOn { get; set; }

        [JsonProperty("editedBy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int EditedBy { get; set; }

        [JsonProperty("recycledOn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset? RecycledOn { get; set; }

        [JsonProperty("recycledBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }

        [JsonProperty("schoolID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int SchoolID { get; set; }

        [JsonProperty("code", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ST_File
    {
        [JsonProperty("id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }

        [JsonProperty("schoolID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int SchoolID { get; set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("mode", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ST_FileMode Mode { get; set; }

        [JsonProperty("isFileCopied", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsFileCopied { get; set; }

        [JsonProperty("defaultTeacherLoad", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double DefaultTeacherLoad { get; set; }

        [JsonProperty("defaultSubjectLoad", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double DefaultSubjectLoad { get; set; }

        [JsonProperty("defaultCodeScheme", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public long DefaultCodeScheme { get; set; }

        [JsonProperty("minutesPerPeriodsLoad", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int MinutesPerPeriodsLoad { get; set; }

        [JsonProperty("createdOn", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset CreatedOn { get; set; }

        [JsonProperty("createdBy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }

        [JsonProperty("editedOn", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset EditedOn { get; set; }

        [JsonProperty("editedBy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int EditedBy { get; set; }

        [JsonProperty("recycledOn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset? RecycledOn { get; set; }

        [JsonProperty("recycledBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ST_ImportLog
    {
        [JsonProperty("upsertCounts", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<UpsertCount> UpsertCounts { get; set; }

        [JsonProperty("mergeSplitCount", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int MergeSplitCount { get; set; }

        [JsonProperty("mergeGroupCount", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int MergeGroupCount { get; set; }

        [JsonProperty("recodedSubjects", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<TextChange> RecodedSubjects { get; set; }

        [JsonProperty("skippedItems", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SkippedRecordCount> SkippedItems { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ST_ImportOptions
    {
        [JsonProperty("fileId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public long FileId { get; set; }

        [JsonProperty("matchSubjectOn", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SubjectMatchType MatchSubjectOn { get; set; }

        [JsonProperty("importBaseData", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportBaseData { get; set; }

        [JsonProperty("importConcurrentGroups", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportConcurrentGroups { get; set; }

        [JsonProperty("overwriteExistingGroups", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool OverwriteExistingGroups { get; set; }

        [JsonProperty("preserveIntegrity", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool PreserveIntegrity { get; set; }

        [JsonProperty("importAllocations", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportAllocations { get; set; }

        [JsonProperty("importBaseYearLevels", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportBaseYearLevels { get; set; }

        [JsonProperty("importBaseFaculties", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportBaseFaculties { get; set; }

        [JsonProperty("importBaseTeachers", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportBaseTeachers { get; set; }

        [JsonProperty("importBaseSubjects", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportBaseSubjects { get; set; }

        [JsonProperty("importBaseUnscheduledDuties", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportBaseUnscheduledDuties { get; set; }

        [JsonProperty("allClassConstraints", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool AllClassConstraints { get; set; }

        [JsonProperty("importCCGs", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportCCGs { get; set; }

        [JsonProperty("importSTCGs", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportSTCGs { get; set; }

        [JsonProperty("importBCGs", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportBCGs { get; set; }

        [JsonProperty("importSCGs", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportSCGs { get; set; }

        [JsonProperty("importSemesterisation", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ImportSemesterisation { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ST_Subject
    {
        [JsonProperty("id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }

        [JsonProperty("order", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Order { get; set; }

        [JsonProperty("fileID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int FileID { get; set; }

        [JsonProperty("subjectID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int SubjectID { get; set; }

        [JsonProperty("core", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool Core { get; set; }

        [JsonProperty("instances", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Instances { get; set; }

        [JsonProperty("autoInstances", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int AutoInstances { get; set; }

        [JsonProperty("balance1", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Balance1 { get; set; }

        [JsonProperty("balance2", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Balance2 { get; set; }

        [JsonProperty("codeGenScheme", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public long CodeGenScheme { get; set; }

        [JsonProperty("isUnscheduled", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsUnscheduled { get; set; }

        [JsonProperty("yearLevelID", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long? YearLevelID { get; set; }

        [JsonProperty("doNotStaff", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool DoNotStaff { get; set; }

        [JsonProperty("childCodes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ChildCodes { get; set; }

        [JsonProperty("faculties", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ST_SubjectFaculty> Faculties { get; set; }

        [JsonProperty("subjectKey", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid SubjectKey { get; set; }

        [JsonProperty("schoolID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int SchoolID { get; set; }

        [JsonProperty("code", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }

        [JsonProperty("bosCode", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BosCode { get; set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("noOfSubgrids", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? NoOfSubgrids { get; set; }

        [JsonProperty("unitValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? UnitValue { get; set; }

        [JsonProperty("subjectValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string SubjectValue { get; set; }

        [JsonProperty("maxClassSize", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int MaxClassSize { get; set; }

        [JsonProperty("gender", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Gender { get; set; }

        [JsonProperty("orderNo", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int OrderNo { get; set; }

        [JsonProperty("groupOrderNo", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? GroupOrderNo { get; set; }

        [JsonProperty("status", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool Status { get; set; }

        [JsonProperty("subgrid", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Subgrid { get; set; }

        [JsonProperty("allowGenderBreaches", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool AllowGenderBreaches { get; set; }

        [JsonProperty("allowPrerequisiteBreaches", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool AllowPrerequisiteBreaches { get; set; }

        [JsonProperty("yearLevel", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string YearLevel { get; set; }

        [JsonProperty("load", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Load { get; set; }

        [JsonProperty("createdOn", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset CreatedOn { get; set; }

        [JsonProperty("createdBy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }

        [JsonProperty("editedOn", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset EditedOn { get; set; }

        [JsonProperty("editedBy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int EditedBy { get; set; }

        [JsonProperty("recycledBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }

        [JsonProperty("recycledOn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset? RecycledOn { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ST_SubjectFaculty
    {
        [JsonProperty("linkID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int LinkID { get; set; }

        [JsonProperty("facultyID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int FacultyID { get; set; }
    }

    /// <summary>
    /// A recommendation as the service sends it: 005's BaseRecommendation is abstract (each kind computes its texts), so
    /// a reply is read into the values it carries.
    /// </summary>
    public class BaseRecommendation
    {
        public string Title { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public SelteRia.Recommendations.BaseRecommendation.SeverityType Severity { get; set; }
        public bool IsRecommended { get; set; }
    }

    #endregion
}
