using Newtonsoft.Json;
using System;

namespace BrataZo.Services
{
    #pragma warning disable // Disable all warnings

    /// <summary>
    /// Archive table for periods, i.e timetable archive
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class TDS_PeriodsArchive 
    {
        [JsonProperty("Id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        [JsonProperty("tdArchiveID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int TdArchiveID { get; set; }
        
        [JsonProperty("dayID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int DayID { get; set; }
        
        [JsonProperty("code", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }
        
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [JsonProperty("startTime", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string StartTime { get; set; }
        
        [JsonProperty("endTime", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string EndTime { get; set; }
        
        [JsonProperty("doubles", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Doubles { get; set; }
        
        [JsonProperty("triples", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Triples { get; set; }
        
        [JsonProperty("quadruples", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Quadruples { get; set; }
        
        [JsonProperty("siteMove", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool SiteMove { get; set; }
        
        [JsonProperty("dayNo", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int DayNo { get; set; }
        
        [JsonProperty("dayOrder", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int DayOrder { get; set; }
        
        [JsonProperty("number", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Number { get; set; }
        
        [JsonProperty("load", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Load { get; set; }
        
        [JsonProperty("order", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Order { get; set; }
        
        [JsonProperty("periodKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? PeriodKey { get; set; }
        
        [JsonProperty("dayCode", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string DayCode { get; set; }
    }
}
