using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace BrataZo.Services
{
    #region Body Classes
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class WP_ParentConfirmation
    {
        [JsonProperty("receiptID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public long ReceiptID { get; set; }
        [JsonProperty("contactID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int ContactID { get; set; }
        [JsonProperty("responseID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public Guid ResponseID { get; set; }
        [JsonProperty("setOn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? SetOn { get; set; }
        [JsonProperty("approval", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ApprovalTypes Approval { get; set; }
        [JsonProperty("responseDate", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? ResponseDate { get; set; }
    }
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class WP_Preference
    {
        [JsonProperty("id", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public long Id { get; set; }
        [JsonProperty("fileID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int FileID { get; set; }
        [JsonProperty("groupID", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long? GroupID { get; set; }
        [JsonProperty("groupSubjectID", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long? GroupSubjectID { get; set; }
        [JsonProperty("subjectID", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long? SubjectID { get; set; }
        [JsonProperty("classID", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long? ClassID { get; set; }
        [JsonProperty("receiptID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public long ReceiptID { get; set; }
        [JsonProperty("subgrid", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Subgrid { get; set; }
        [JsonProperty("response", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? Response { get; set; }
        [JsonProperty("yesNo", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool YesNo { get; set; }
        [JsonProperty("reserve", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool Reserve { get; set; }
        [JsonProperty("breach", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? Breach { get; set; }
        [JsonProperty("groupOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? GroupOrder { get; set; }
        [JsonProperty("score", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Score { get; set; }
        [JsonProperty("order", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int Order { get; set; }
        [JsonProperty("createdOn", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset CreatedOn { get; set; }
        [JsonProperty("createdBy", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
        [JsonProperty("editedOn", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset EditedOn { get; set; }
        [JsonProperty("editedBy", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
        [JsonProperty("recycledOn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? RecycledOn { get; set; }
        [JsonProperty("recycledBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
    }
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class WP_Receipt
    {
        [JsonProperty("id", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public long Id { get; set; }
        [JsonProperty("fileID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int FileID { get; set; }
        [JsonProperty("studentID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public long StudentID { get; set; }
        [JsonProperty("streamID", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long? StreamID { get; set; }
        [JsonProperty("type", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ReceiptTypes Type { get; set; }
        [JsonProperty("studentConfirmed", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? StudentConfirmed { get; set; }
        [JsonProperty("adminConfirmed", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool AdminConfirmed { get; set; }
        [JsonProperty("key", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public Guid Key { get; set; }
        [JsonProperty("isManagerOverride", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsManagerOverride { get; set; }
        [JsonProperty("createdOn", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset CreatedOn { get; set; }
        [JsonProperty("createdBy", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
        [JsonProperty("editedOn", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset EditedOn { get; set; }
        [JsonProperty("editedBy", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
        [JsonProperty("recycledOn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? RecycledOn { get; set; }
        [JsonProperty("recycledBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
        [JsonProperty("preferences", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<WP_Preference>? Preferences { get; set; }
        [JsonProperty("parentConfirmations", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<WP_ParentConfirmation>? ParentConfirmations { get; set; }
    }
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class WP_Rule
    {
        [JsonProperty("id", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public long Id { get; set; }
        [JsonProperty("fileID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int FileID { get; set; }
        [JsonProperty("type", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int Type { get; set; }
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? Name { get; set; }
        [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? Description { get; set; }
        [JsonProperty("logic", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? Logic { get; set; }
        [JsonProperty("bidirectional", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool Bidirectional { get; set; }
        [JsonProperty("excludeReserves", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool ExcludeReserves { get; set; }
        [JsonProperty("includeCompleted", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool IncludeCompleted { get; set; }
        [JsonProperty("minimum", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int Minimum { get; set; }
        [JsonProperty("maximum", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int Maximum { get; set; }
        [JsonProperty("createdOn", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset CreatedOn { get; set; }
        [JsonProperty("createdBy", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
        [JsonProperty("editedOn", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset EditedOn { get; set; }
        [JsonProperty("editedBy", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
        [JsonProperty("recycledOn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? RecycledOn { get; set; }
        [JsonProperty("recycledBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
        [JsonProperty("children", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<WP_RuleLink>? Children { get; set; }
        [JsonProperty("parents", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<WP_RuleLink>? Parents { get; set; }
        [JsonProperty("groups", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<WP_RuleLink>? Groups { get; set; }
    }
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class WP_RuleLink
    {
        [JsonProperty("linkID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public long LinkID { get; set; }
        [JsonProperty("itemID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public long ItemID { get; set; }
        [JsonProperty("subgrid", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int Subgrid { get; set; }
        [JsonProperty("score", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Score { get; set; }
    }
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class WP_Stream
    {
        [JsonProperty("id", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public long Id { get; set; }
        [JsonProperty("fileID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int FileID { get; set; }
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? Name { get; set; }
        [JsonProperty("minUnitValue", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int MinUnitValue { get; set; }
        [JsonProperty("maxUnitValue", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int MaxUnitValue { get; set; }
        [JsonProperty("instructions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? Instructions { get; set; }
        [JsonProperty("receiptInstructions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? ReceiptInstructions { get; set; }
        [JsonProperty("signatureRequiredMode", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SignatureRequiredMode { get; set; }
        [JsonProperty("status", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool Status { get; set; }
        [JsonProperty("order", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int Order { get; set; }
        [JsonProperty("createdOn", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset CreatedOn { get; set; }
        [JsonProperty("createdBy", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
        [JsonProperty("editedOn", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset EditedOn { get; set; }
        [JsonProperty("editedBy", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
        [JsonProperty("recycledOn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? RecycledOn { get; set; }
        [JsonProperty("recycledBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
        [JsonProperty("groups", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<WP_StreamGroup>? Groups { get; set; }
    }
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class WP_StreamGroup
    {
        [JsonProperty("id", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public long Id { get; set; }
        [JsonProperty("fileID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int FileID { get; set; }
        [JsonProperty("streamID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public long StreamID { get; set; }
        [JsonProperty("groupID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public long GroupID { get; set; }
        [JsonProperty("order", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int Order { get; set; }
        [JsonProperty("createdOn", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset CreatedOn { get; set; }
        [JsonProperty("createdBy", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
        [JsonProperty("editedOn", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset EditedOn { get; set; }
        [JsonProperty("editedBy", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
        [JsonProperty("recycledOn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? RecycledOn { get; set; }
        [JsonProperty("recycledBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
    }
    #endregion
}
