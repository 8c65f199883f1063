using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;

namespace BrataZo.Services
{
    #pragma warning disable // Disable all warnings

    /// <summary>
    /// Database Query Group object. Holds a group setting that is either linked to a query or a query group.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class TDS_QueryGroupField 
    {
        [JsonProperty("id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        [JsonProperty("queryID", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? QueryID { get; set; }
        
        [JsonProperty("queryGroupID", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? QueryGroupID { get; set; }
        
        [JsonProperty("logic", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public LogicType Logic { get; set; }
        
        [JsonProperty("index", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Index { get; set; }
        
        [JsonProperty("start", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Start { get; set; }
        
        [JsonProperty("end", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? End { get; set; }
        
        [JsonProperty("parentId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int ParentId { get; set; }
        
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
        
        [JsonProperty("queryItems", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<TDS_QueryItem> QueryItems { get; set; }
    }
}
