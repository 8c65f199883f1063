namespace BrataZo.Services
{
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DO_GetLessonDigestResult 
    {
        [Newtonsoft.Json.JsonProperty("calendarID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int CalendarID { get; set; }
    
        [Newtonsoft.Json.JsonProperty("date", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset Date { get; set; }
    
        [Newtonsoft.Json.JsonProperty("dayCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DayCode { get; set; }
    
        [Newtonsoft.Json.JsonProperty("timeframeOrderNo", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TimeframeOrderNo { get; set; }
    
        [Newtonsoft.Json.JsonProperty("groupRowID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string GroupRowID { get; set; }
    
        [Newtonsoft.Json.JsonProperty("facultyCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FacultyCode { get; set; }
    
        [Newtonsoft.Json.JsonProperty("facultyGroupCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FacultyGroupCode { get; set; }
    
        [Newtonsoft.Json.JsonProperty("rollClassID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RollClassID { get; set; }
    
        [Newtonsoft.Json.JsonProperty("rollClassCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RollClassCode { get; set; }
    
        [Newtonsoft.Json.JsonProperty("rollClassName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RollClassName { get; set; }
    
        [Newtonsoft.Json.JsonProperty("rollClassOrder", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RollClassOrder { get; set; }
    
        [Newtonsoft.Json.JsonProperty("mrcgid", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Mrcgid { get; set; }
    
        [Newtonsoft.Json.JsonProperty("classID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ClassID { get; set; }
    
        [Newtonsoft.Json.JsonProperty("classCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ClassCode { get; set; }
    
        [Newtonsoft.Json.JsonProperty("className", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ClassName { get; set; }
    
        [Newtonsoft.Json.JsonProperty("classOrder", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ClassOrder { get; set; }
    
        [Newtonsoft.Json.JsonProperty("teacherID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TeacherID { get; set; }
    
        [Newtonsoft.Json.JsonProperty("teacherCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TeacherCode { get; set; }
    
        [Newtonsoft.Json.JsonProperty("roomID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RoomID { get; set; }
    
        [Newtonsoft.Json.JsonProperty("roomCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RoomCode { get; set; }
    
        [Newtonsoft.Json.JsonProperty("roomName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RoomName { get; set; }
    
        [Newtonsoft.Json.JsonProperty("roomOrder", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RoomOrder { get; set; }
    
        [Newtonsoft.Json.JsonProperty("roomSite", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RoomSite { get; set; }
    
        [Newtonsoft.Json.JsonProperty("yardDutyID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? YardDutyID { get; set; }
    
        [Newtonsoft.Json.JsonProperty("yardDutyCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string YardDutyCode { get; set; }
    
        [Newtonsoft.Json.JsonProperty("yardDutyAreaID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? YardDutyAreaID { get; set; }
    
        [Newtonsoft.Json.JsonProperty("yardDutyArea", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string YardDutyArea { get; set; }
    
        [Newtonsoft.Json.JsonProperty("yardDutyOrder", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? YardDutyOrder { get; set; }
    
        [Newtonsoft.Json.JsonProperty("students", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Students { get; set; }
    
        [Newtonsoft.Json.JsonProperty("meetingID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MeetingID { get; set; }
    
        [Newtonsoft.Json.JsonProperty("meetingCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MeetingCode { get; set; }
    
        [Newtonsoft.Json.JsonProperty("meetingArea", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MeetingArea { get; set; }
    
        [Newtonsoft.Json.JsonProperty("meetingOrder", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MeetingOrder { get; set; }
    
        [Newtonsoft.Json.JsonProperty("cancellationID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? CancellationID { get; set; }
    
        [Newtonsoft.Json.JsonProperty("absenceID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? AbsenceID { get; set; }
    
        [Newtonsoft.Json.JsonProperty("absencesCounted", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AbsencesCounted { get; set; }
    
        [Newtonsoft.Json.JsonProperty("order", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Order { get; set; }
    
        [Newtonsoft.Json.JsonProperty("load", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? Load { get; set; }
    
    }
}
