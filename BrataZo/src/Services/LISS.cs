namespace BrataZo.Services
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class LISSConfig 
    {
        [Newtonsoft.Json.JsonPropertyAttribute("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("callName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CallName { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class LISSConsumption 
    {
        /// <summary>
        /// The row ID for this consumption database
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }
    
        /// <summary>
        /// The School ID in the Advanced Database
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("schoolID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int SchoolID { get; set; }
    
        /// <summary>
        /// The ID of the campus in the Advanced Database
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("campusID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? CampusID { get; set; }
    
        /// <summary>
        /// The Term Dates ID to export into timetabling
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("termDatesID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TermDatesID { get; set; }
    
        /// <summary>
        /// The school name from the provider end
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("schoolName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SchoolName { get; set; }
    
        /// <summary>
        /// The URL to connect to for the provider
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("providerUrl", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ProviderUrl { get; set; }
    
        /// <summary>
        /// The API user to log into the provider with, if needed.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("userName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string UserName { get; set; }
    
        /// <summary>
        /// The API password to log into the provider with, if needed
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("password", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Password { get; set; }
    
        /// <summary>
        /// The user agent to send with API requests.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("userAgent", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string UserAgent { get; set; }
    
        /// <summary>
        /// The client ID to use when logging into a provider with an AD FS federated
        /// login process.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("clientId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ClientId { get; set; }
    
        /// <summary>
        /// The client secret to use when logging into a provider with an AD FS federated
        /// login process.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("clientSecret", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ClientSecret { get; set; }
    
        /// <summary>
        /// Does imports as soon as TT columns are added
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("immediateSync", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool ImmediateSync { get; set; }
    
        /// <summary>
        /// Last time a rollover was executed by TimeTabler
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("lastSync", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? LastSync { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("createdOn", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset CreatedOn { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("createdBy", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("editedOn", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset EditedOn { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("editedBy", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("recycledOn", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? RecycledOn { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("recycledBy", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("syncAtTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SyncAtTime { get; set; }
    
        /// <summary>
        /// The ID of the timetable that is migrated via this consumption database.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("tT_FileID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TT_FileID { get; set; }
    
        /// <summary>
        /// Whether the database is active to sync to the provider
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("active", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Active { get; set; }
    
        /// <summary>
        /// Database name
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("schema", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Schema { get; set; }
    
        /// <summary>
        /// The earliest date in the timetable that is available for consumption row imports
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("tT_StartDate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? TT_StartDate { get; set; }
    
        /// <summary>
        /// The latest date in the timetable that is available for consumption row imports
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("tT_EndDate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? TT_EndDate { get; set; }
    
        /// <summary>
        /// The structure of the timetable. Enum of 
        ///  1|Days-Per-Week.
        ///  2|Date-Matrix.
        ///  3|Cycle-Days-Per-Week.
        ///  4|Cycle-Days-Ineligible.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("ttStructure", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TtStructure { get; set; }
    
        /// <summary>
        /// The number of past days/cycle days to import consumption rows from
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("dO_PastHorizon", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? DO_PastHorizon { get; set; }
    
        /// <summary>
        /// The number of future days/cycle days to import consumption rows from
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("dO_Horizon", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? DO_Horizon { get; set; }
    
        /// <summary>
        /// The date to start importing into Compass py-py or semester planning infill
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("compass_StartDate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? Compass_StartDate { get; set; }
    
        /// <summary>
        /// The date to end importing into Compass py-py or semester planning infill
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("compass_EndDate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? Compass_EndDate { get; set; }
    
        /// <summary>
        /// Count of lesson insert failures that are excessively failing and need reconciling
        /// A value is added here /each run/ a failure cannot be resolved due to the default impossible actions
        /// i.e. MANUAL_REVIEW_ ACTION or NFS_GRADES_IN_CLASS
        /// A fail of this type normally requires manual action to either set a manual resolution (bypassing
        /// the import) or fix the default action for the requirement.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("syncFailed", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SyncFailed { get; set; }
    
        /// <summary>
        /// **Internal use**
        /// Whether to run the validation of times in this metabase
        /// for validation errors (and insert failure logs)
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("runValidation", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool RunValidation { get; set; }
    
        /// <summary>
        /// Date and time to be syncing this metabase, used for next sync date calcuations normally when the provider
        /// is using the Date-Matrix timetable structure.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("targetSyncDate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? TargetSyncDate { get; set; }
    
        /// <summary>
        /// Whether a structure is currently supported. This is used to manage providers who have
        /// enrolled in the migration tool to a structure that is not yet implemented.
        /// All TT_Structures returned for display purposes but marked as current invalid are
        /// excluded from actively migrating.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("isTtStructureSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? IsTtStructureSupported { get; set; }
    
        /// <summary>
        /// The provider status
        ///  10|Synced.
        ///  20|In-Progress.
        ///  25|In-Progress-With-Errors.
        ///  30|Failed.
        ///  35|Unknown.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("status", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ProviderStatus Status { get; set; }
    
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class LISSResolutionAction 
    {
        [Newtonsoft.Json.JsonPropertyAttribute("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("fieldNames", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> FieldNames { get; set; }
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class LISSResolutionRule 
    {
        [Newtonsoft.Json.JsonPropertyAttribute("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Id { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("lissConsumptionID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int LissConsumptionID { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("requirementID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int RequirementID { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("actionID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ActionID { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("actionData1", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ActionData1 { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("actionData2", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ActionData2 { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("executeForAll", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool ExecuteForAll { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("availableResolutions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<LISSResolutionAction> AvailableResolutions { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("action", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public LISSResolutionAction Action { get; set; }
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class LessonCancellation 
    {
        /// <summary>
        /// A new int identifying the calendar ID.
        /// (*MAY* vary between import and digest - order may change.)
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }
    
        /// <summary>
        /// The ID of the calendar in the Advanced Database
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("calendarID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int CalendarID { get; set; }
    
        /// <summary>
        /// The ID of the channel with sub timeframes.
        /// Used to find the subtimeframe of a mid channel time lesson cancellation.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("calendarActivityTimeframeID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? CalendarActivityTimeframeID { get; set; }
    
        /// <summary>
        /// The date the lesson cancellation is on
        /// for a time-based lesson this is the time converted to DateTimeOffset format (e.g. dummy day 0001-01-01 plus time)
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("date", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset Date { get; set; }
    
        /// <summary>
        /// The order of an activity within a given day, e.g. timeframe #1, #2, etc.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("timeframeOrderNo", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int TimeframeOrderNo { get; set; }
    
        /// <summary>
        /// The unique value to identify the activity for the source provider.
        /// This is a checksum on a mix of the calendarID and other uncommon values
        /// Checksums are subject to change if an error is found in the algorithm
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("groupRowID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string GroupRowID { get; set; }
    
        /// <summary>
        /// Cancellation reason ID, a value from /api/cancellation_reason
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("cancellationReasonID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int CancellationReasonID { get; set; }
    
        /// <summary>
        /// The cancellation order of an activity within a given day, e.g. activity #1, #2, etc.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("order", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Order { get; set; }
    
        /// <summary>
        /// The MRCG ID for multiple rollclasses.
        /// DO NOT USE. THIS IS INTERNAL MANAGEMENT LOGIC ONLY.
        /// Use groupRowId to determine similar or duplicates.
        /// i.e. groupRowID stays the same, mrcgid ascends on each new cancelled activity.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("mrcgid", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Mrcgid { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("createdOn", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset CreatedOn { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("createdBy", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("editedOn", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset EditedOn { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("editedBy", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("recycledOn", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? RecycledOn { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("recycledBy", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class LessonDigest 
    {
        /// <summary>
        /// A new int identifying the activity.
        /// (*MAY* vary between consumptions - order may change.)
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("calendarID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int CalendarID { get; set; }
    
        /// <summary>
        /// The date the lesson is on
        /// for a time-based lesson this is the time converted to DateTimeOffset format (e.g. dummy day 0001-01-01 plus time)
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("date", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset Date { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("dayCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DayCode { get; set; }
    
        /// <summary>
        /// The order of an activity within a given day, e.g. activity #1, #2, etc.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("timeframeOrderNo", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TimeframeOrderNo { get; set; }
    
        /// <summary>
        /// The unique value to identify the activity for the source provider.
        /// This is a checksum on a mix of the calendarID and other uncommon values
        /// Checksums are subject to change if an error is found in the algorithm
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("groupRowID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string GroupRowID { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("facultyCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FacultyCode { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("facultyGroupCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FacultyGroupCode { get; set; }
    
        /// <summary>
        /// Roll class ID
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("rollClassID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RollClassID { get; set; }
    
        /// <summary>
        /// Roll class code.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("rollClassCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RollClassCode { get; set; }
    
        /// <summary>
        /// Roll class name
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("rollClassName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RollClassName { get; set; }
    
        /// <summary>
        /// Roll class order
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("rollClassOrder", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RollClassOrder { get; set; }
    
        /// <summary>
        /// The MRCG ID of the rollclass. Sorting metric for an amount of roll classes
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("mrcgid", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Mrcgid { get; set; }
    
        /// <summary>
        /// Class ID
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("classID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ClassID { get; set; }
    
        /// <summary>
        /// Class code
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("classCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ClassCode { get; set; }
    
        /// <summary>
        /// Class name
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("className", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ClassName { get; set; }
    
        /// <summary>
        /// Class order
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("classOrder", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ClassOrder { get; set; }
    
        /// <summary>
        /// Teacher ID
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("teacherID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TeacherID { get; set; }
    
        /// <summary>
        /// Teacher code
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("teacherCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TeacherCode { get; set; }
    
        /// <summary>
        /// Room ID
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("roomID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RoomID { get; set; }
    
        /// <summary>
        /// Room code
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("roomCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RoomCode { get; set; }
    
        /// <summary>
        /// Room name
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("roomName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RoomName { get; set; }
    
        /// <summary>
        /// Room order
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("roomOrder", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RoomOrder { get; set; }
    
        /// <summary>
        /// The location of the room.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("roomSite", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RoomSite { get; set; }
    
        /// <summary>
        /// The yard duty or equipment station ID
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("yardDutyID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? YardDutyID { get; set; }
    
        /// <summary>
        /// The yard duty or equipment station code
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("yardDutyCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string YardDutyCode { get; set; }
    
        /// <summary>
        /// The yard duty area ID
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("yardDutyAreaID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? YardDutyAreaID { get; set; }
    
        /// <summary>
        /// The yard duty area description
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("yardDutyArea", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string YardDutyArea { get; set; }
    
        /// <summary>
        /// The yard duty or equipment station sorting value
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("yardDutyOrder", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? YardDutyOrder { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("students", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Students { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("meetingID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MeetingID { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("meetingCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MeetingCode { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("meetingArea", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MeetingArea { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("meetingOrder", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MeetingOrder { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("order", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Order { get; set; }
    
        /// <summary>
        /// Calculated as the number of year groups and students.
        /// If there are no year groups assigned, student value is uses.
        /// If there are year groups assigned, both values (students = 0 and yeargroups = 3) will be used.
        /// The value is a calculated rounded double to 2dp
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("load", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? Load { get; set; }
    
    }
    
}
