/*
 * Declares plain data classes that Newtonsoft.Json maps to and from JSON objects for timetable
 * records: meetings, multi roll class groups, periods, roll classes, roll class groups, rooms and
 * settings. They hold no logic and share no state, and each property is bound to the key named in
 * its attribute, so renaming a C# property leaves the JSON name unchanged. Properties marked
 * DisallowNull may be missing from input but must not be null when present, while those marked
 * Default accept both. The System alias inside the namespace makes the System.Collections and
 * System.DateTimeOffset references resolve to the global System namespace. Each class is partial,
 * so members can be added in another declaration of the same class.
 */
namespace BrataZo.Services {
    using System = global::System;

    /// <summary>
    /// A meeting consisting of instances
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class TT_Meeting 
    {
        /// <summary>
        /// Id is a non-nullable long, so NullValueHandling.Ignore never drops it on output: a
        /// meeting built in code without an id is written as 0. On input a missing id key also
        /// leaves 0, so a zero id cannot be told apart from an absent one.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Id { get; set; }
        
        /// <summary>
        /// FileID is a plain int here and on every other class in this namespace; nothing in these
        /// classes links it to another property or checks that it matches across records.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("fileID", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int FileID { get; set; }
        
        /// <summary>
        /// Code and Name use Required.Default, so null, missing or empty strings all deserialize
        /// without error, and a null value is left out of the serialized object rather than written
        /// as null.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("code", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Code { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("name", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        /// <summary>
        /// Load is a double, so fractional values such as 0.5 survive a round trip and whole JSON
        /// numbers such as 2 also bind; the same key has the same type on TT_Period and
        /// TT_RollClassGroup.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("load", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public double Load { get; set; }
        
        /// <summary>
        /// RecycledBy and RecycledOn are nullable with Required.Default: an absent or null key
        /// leaves them null, and while null they are omitted on output, so the receiving side sees
        /// no recycled keys at all.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("recycledBy", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("recycledOn", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.DateTimeOffset? RecycledOn { get; set; }
        
        /// <summary>
        /// Instances, Unavailables and Teachers stay null, not empty, when their key is absent, so
        /// code that iterates them must check for null first; when the key is present, Newtonsoft
        /// fills the ICollection with a List of the element type.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("instances", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<MeetingInstance> Instances { get; set; }
        
        /// <summary>
        /// Unavailables appears under the same key on TT_RollClassGroup and TT_Room, but each class
        /// uses a different element type, so code handling all three cannot share one element type
        /// for this key.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("unavailables", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<MeetingUnavailable> Unavailables { get; set; }
        
        /// <summary>
        /// Teachers here holds MeetingTeacher objects, whereas the teachers key on TT_Setting holds
        /// bare long values, so moving data between the two needs an explicit mapping step.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("teachers", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<MeetingTeacher> Teachers { get; set; }
    
    }
    
    /// <summary>
    /// A roll class group that allocates multiple roll class groups to a student. This is used to create composite groups or blocks eg ABC, PQR
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class TT_MultiRollClassGroup 
    {
        /// <summary>
        /// Unlike TT_Meeting, this class carries created and edited audit fields alongside the
        /// recycled ones; all of them are set only by the caller or by deserialization.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Id { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("fileID", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int FileID { get; set; }
        
        /// <summary>
        /// Code and DefaultCode are independent strings: nothing in this class copies one into the
        /// other or falls back to DefaultCode when Code is null.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("code", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Code { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("defaultCode", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DefaultCode { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("name", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        /// <summary>
        /// RollClassGroupIDs has the same long type as TT_RollClassGroup.Id, but nothing here
        /// checks that listed values exist; because the collection is a List, duplicates are kept,
        /// an empty array gives an empty collection and a missing key gives null.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("rollClassGroupIDs", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<long> RollClassGroupIDs { get; set; }
        
        /// <summary>
        /// CreatedOn and EditedOn are non-nullable: if the key is missing they stay at
        /// default(DateTimeOffset), 0001-01-01 00:00:00 +00:00, and that value is then written back
        /// out on serialization because Ignore only skips nulls, not defaults.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("createdOn", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset CreatedOn { get; set; }
        
        /// <summary>
        /// CreatedBy and EditedBy are plain ints, so a missing key yields 0, whereas RecycledBy
        /// below is int? and yields null in the same case.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("createdBy", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
        
        /// <summary>
        /// Nothing here updates EditedOn or EditedBy when other properties change; setting them is
        /// left to whoever changes the record.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("editedOn", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset EditedOn { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("editedBy", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
        
        /// <summary>
        /// RecycledOn and RecycledBy are set independently; nothing here requires both to be null
        /// or both to be filled.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("recycledOn", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.DateTimeOffset? RecycledOn { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("recycledBy", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
    
    }
    
    /// <summary>
    /// A monitor or duty period
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class TT_Period 
    {
        /// <summary>
        /// TT_Period has no created, edited or recycled fields, so it keeps no audit data of its
        /// own and a round trip carries only the keys listed below.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Id { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("fileID", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int FileID { get; set; }
        
        /// <summary>
        /// DayID, DayNumber and DayCode are stored side by side with different types, a long, an
        /// int and a string; nothing in the class keeps them consistent with each other.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("dayID", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public long DayID { get; set; }
        
        /// <summary>
        /// Number and Index are separate ints that both default to 0 when their key is missing;
        /// nothing here derives one from the other or requires either to be unique.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("number", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Number { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("dayNumber", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int DayNumber { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("name", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("code", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Code { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("dayCode", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DayCode { get; set; }
        
        /// <summary>
        /// Doubles, Triples and Quadruples are bools here, but the same key names carry ints on
        /// TT_RollClassGroup, so code that handles both classes must not assume one type for these
        /// keys.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("doubles", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Doubles { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("triples", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Triples { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("quadruples", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Quadruples { get; set; }
        
        /// <summary>
        /// A missing siteMove key reads as false, the same as an explicit false, so absence and a
        /// false value cannot be told apart after deserialization.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("siteMove", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool SiteMove { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("load", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public double Load { get; set; }
        
        /// <summary>
        /// Index is a non-nullable int, so it is always written on output, including the 0 left by
        /// a missing key.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("index", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Index { get; set; }
        
        /// <summary>
        /// StartTime and EndTime are kept as raw strings with no format enforced; if callers order
        /// periods by them as text, an ordinal comparison puts "9:00" after "10:00" because the
        /// character 9 sorts above 1. DisallowNull on a string still lets an absent key leave null,
        /// which is then omitted on output.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("startTime", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string StartTime { get; set; }
        
        /// <summary>
        /// Nothing in this class checks that EndTime falls after StartTime or that either one
        /// parses as a time.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("endTime", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string EndTime { get; set; }
    
    }
    
    /// <summary>
    /// A roll class, ie. a year level group; Year 7, Year 8
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class TT_RollClass 
    {
        /// <summary>
        /// TT_RollClass keeps the same audit and recycle fields as TT_MultiRollClassGroup, with the
        /// same defaults when keys are missing.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Id { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("fileID", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int FileID { get; set; }
        
        /// <summary>
        /// YearLevelID is a non-nullable long, so a missing key leaves 0; nothing here checks that
        /// it refers to an existing record.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("yearLevelID", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public long YearLevelID { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("code", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Code { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("name", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        /// <summary>
        /// Order is an int with default 0; nothing in this class sorts by it or requires distinct
        /// values, so two roll classes can carry the same order.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("order", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Order { get; set; }
        
        /// <summary>
        /// CreatedOn stays at default(DateTimeOffset) when absent and is then serialized as that
        /// minimum value, since only nulls are skipped.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("createdOn", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset CreatedOn { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("createdBy", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("editedOn", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset EditedOn { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("editedBy", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("recycledOn", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.DateTimeOffset? RecycledOn { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("recycledBy", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
    
    }
    
    /// <summary>
    /// A grouping of students that take classes together. Think house or home group from another timetabling system.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class TT_RollClassGroup 
    {
        /// <summary>
        /// TT_RollClassGroup combines scheduling counts, audit fields and two child collections;
        /// only MrcgId, the recycle fields and the collections can be null.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Id { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("fileID", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int FileID { get; set; }
        
        /// <summary>
        /// RollClassID is a long with no nullable form, so an unset value is written as 0 rather
        /// than omitted.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("rollClassID", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public long RollClassID { get; set; }
        
        /// <summary>
        /// Block is an optional string with Required.Default; null or absent leaves it null and it
        /// is then dropped from the output.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("block", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Block { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("load", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public double Load { get; set; }
        
        /// <summary>
        /// Periods, Doubles, Triples and Quadruples are separate ints; nothing here checks that
        /// they sum to or fit within Periods, and a missing key leaves each at 0.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("periods", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Periods { get; set; }
        
        /// <summary>
        /// Doubles here is an int, while TT_Period declares a bool under the same key, so values
        /// cannot be copied across without conversion.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("doubles", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Doubles { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("triples", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Triples { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("quadruples", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Quadruples { get; set; }
        
        /// <summary>
        /// ColourCode is stored as a plain int; this class does not convert it to a colour type or
        /// check its range.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("colourCode", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ColourCode { get; set; }
        
        /// <summary>
        /// MrcgId is the only nullable id on this class: absent or null leaves it null and omits it
        /// on output, whereas RollClassID is written as 0 when unset. Nothing here keeps it
        /// consistent with RollClassGroupIDs on TT_MultiRollClassGroup.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("mrcgId", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? MrcgId { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("createdOn", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset CreatedOn { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("createdBy", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("editedOn", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset EditedOn { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("editedBy", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("recycledOn", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.DateTimeOffset? RecycledOn { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("recycledBy", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
        
        /// <summary>
        /// Allocations and Unavailables stay null when their key is absent and become Lists when
        /// present, so callers must check for null before iterating.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("allocations", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<RollClassGroupAllocation> Allocations { get; set; }
        
        /// <summary>
        /// The element type here is RollClassGroupUnavailable, not the meeting or room variant used
        /// under the same key in the other classes.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("unavailables", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<RollClassGroupUnavailable> Unavailables { get; set; }
    
    }
    
    /// <summary>
    /// A room in a site
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class TT_Room 
    {
        /// <summary>
        /// TT_Room has the same audit and recycle fields as the other record classes, but declares
        /// RecycledBy before RecycledOn.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Id { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("fileID", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int FileID { get; set; }
        
        /// <summary>
        /// Id, RoomID and RoomKey are three independent values, a long, an int and a nullable Guid;
        /// nothing here derives one from another or checks that they agree.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("roomID", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int RoomID { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("unavailables", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<RoomUnavailable> Unavailables { get; set; }
        
        /// <summary>
        /// RoomKey is Guid?, so an absent or null key leaves null and omits it on output, while a
        /// JSON string that is not a valid GUID makes deserialization throw.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("roomKey", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? RoomKey { get; set; }
        
        /// <summary>
        /// SchoolID and Site are plain ints that default to 0 when their key is missing; nothing
        /// here validates them against other records.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("schoolID", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int SchoolID { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("code", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Code { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("name", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("notes", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Notes { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("site", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Site { get; set; }
        
        /// <summary>
        /// Number is an int separate from Code and Name; nothing requires it to be unique among
        /// rooms.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("number", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Number { get; set; }
        
        /// <summary>
        /// Capacity is an int with no range check, so a missing key gives 0 and negative values are
        /// accepted as read.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("capacity", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Capacity { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("createdOn", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset CreatedOn { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("createdBy", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("editedOn", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset EditedOn { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("editedBy", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
        
        /// <summary>
        /// RecycledBy stays null when absent, unlike CreatedBy and EditedBy above, which fall back
        /// to 0.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("recycledBy", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("recycledOn", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.DateTimeOffset? RecycledOn { get; set; }
    
    }
    
    /// <summary>
    /// The timetable settings
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class TT_Setting 
    {
        /// <summary>
        /// TT_Setting pairs an enum Type with a single numeric Value and an optional list of long
        /// values, with no audit or recycle fields.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Id { get; set; }
        
        [global::Newtonsoft.Json.JsonPropertyAttribute("fileID", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int FileID { get; set; }
        
        /// <summary>
        /// StringEnumConverter writes Type as the name of the TT_SettingType member rather than its
        /// number, so renaming a member changes both the JSON produced and the strings accepted on
        /// input.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("type", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        [global::Newtonsoft.Json.JsonConverter(typeof(global::Newtonsoft.Json.Converters.StringEnumConverter))]
        public TT_SettingType Type { get; set; }
        
        /// <summary>
        /// Value stores one double whatever Type is; this class applies no per-type range, rounding
        /// or unit.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("value", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public double Value { get; set; }
        
        /// <summary>
        /// Teachers is a collection of bare long values that stays null when the key is absent; a
        /// List is used when present, so duplicates are kept as read.
        /// </summary>
        [global::Newtonsoft.Json.JsonPropertyAttribute("teachers", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<long> Teachers { get; set; }
    
    }
}
