using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BrataZo.Services
{
    #pragma warning disable // Disable all warnings

    /// <summary>
    /// Database Query object
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class TDS_Query 
    {
        [JsonProperty("id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        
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
        
        [JsonProperty("groups", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<TDS_QueryGroupField> Groups { get; set; }
        
        [JsonProperty("items", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<TDS_QueryItem> Items { get; set; }
    }
}
