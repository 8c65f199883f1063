namespace BrataZo.Services
{
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DO_GetFileUncountedResult 
    {
        [Newtonsoft.Json.JsonProperty("replacementTeacherCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ReplacementTeacherCode { get; set; }
    
        [Newtonsoft.Json.JsonProperty("cycleStart", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset CycleStart { get; set; }
    
        [Newtonsoft.Json.JsonProperty("cycleEnd", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset CycleEnd { get; set; }
    
        [Newtonsoft.Json.JsonProperty("uncount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? Uncount { get; set; }
    
    }
}
