using Newtonsoft.Json;

namespace BrataZo.Services
{
    #pragma warning disable // Disable all warnings

    /// <summary>
    /// Archive Table for roll classes, i.e timetable archive
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class TDS_RollClassesArchive 
    {
        [JsonProperty("Id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        [JsonProperty("tdArchiveID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int TdArchiveID { get; set; }
        
        [JsonProperty("yearLevelID", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? YearLevelID { get; set; }
        
        [JsonProperty("code", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }
        
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [JsonProperty("order", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Order { get; set; }
    }
}
