/*
 * Serializable description of one timetable day, holding its code, name, index, week index and
 * weekday, the timetable name, and two IDs, with no logic.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model
{
    [DataContract]
    public class TimetableDayDetail
    {
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string TimetableName { get; set; }
        [DataMember]
        public int Index { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public System.DayOfWeek DayOfWeek { get; set; }
        [DataMember]
        public int WeekIndex { get; set; }
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
    }
}
