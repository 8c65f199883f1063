using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Converters;

namespace BrataZo.Services
{
    #pragma warning disable // Disable all warnings

    /// <summary>
    /// Database Query item object. Holds a Query Field with an operation and a value.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class TDS_QueryItem 
    {
        [JsonProperty("id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        [JsonProperty("queryGroupID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int QueryGroupID { get; set; }
        
        [JsonProperty("queryFieldID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int QueryFieldID { get; set; }
        
        [JsonProperty("operation", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public OperationType Operation { get; set; }
        
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
        
        [JsonProperty("logic", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Logic { get; set; }
        
        [JsonProperty("index", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Index { get; set; }
        
        [JsonProperty("createdOn", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset CreatedOn { get; set; }
        
        [JsonProperty("createdBy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int CreatedBy { get; set; }
        
        [JsonProperty("recycledBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? RecycledBy { get; set; }
        
        [JsonProperty("editedOn", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset EditedOn { get; set; }
        
        [JsonProperty("editedBy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int EditedBy { get; set; }
        
        [JsonProperty("recycledOn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset? RecycledOn { get; set; }
    }
}
