namespace BrataZo.Services
{
    using System.Net.Http;
    using System.Net.Http.Headers;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DO_ImportOptions 
    {
        [Newtonsoft.Json.JsonProperty("calendarSettings", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool CalendarSettings { get; set; }
    
        [Newtonsoft.Json.JsonProperty("unsupervisedClasses", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool UnsupervisedClasses { get; set; }
    
        [Newtonsoft.Json.JsonProperty("teacherAbsenceReasons", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool TeacherAbsenceReasons { get; set; }
    
        [Newtonsoft.Json.JsonProperty("lessonCancellationReasons", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool LessonCancellationReasons { get; set; }
    
        [Newtonsoft.Json.JsonProperty("roomAvailabilityReasons", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool RoomAvailabilityReasons { get; set; }
    
        [Newtonsoft.Json.JsonProperty("teacherDetails", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool TeacherDetails { get; set; }
    
        [Newtonsoft.Json.JsonProperty("emergencyTeacherDetails", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool EmergencyTeacherDetails { get; set; }
    
    }
}
