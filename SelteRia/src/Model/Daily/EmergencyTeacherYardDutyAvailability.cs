/*
 * Holds one emergency teacher's availability for a yard-duty session on a date as a plain
 * data-contract model with no mapping to a stored record. Every property is marked for
 * serialization. ID and the audit fields can be set only inside the assembly or by subclasses.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class EmergencyTeacherYardDutyAvailability
    {
        [DataMember]
        public int ID { get; protected internal set; }
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public string TimetableDayCode { get; set; }
        [DataMember]
        public int EmergencyTeacherID { get; set; }
        [DataMember]
        public string YardDutySessionCode { get; set; }
        /// <summary>
        /// SessionNo and Precedes are nullable, so either may be absent from a serialized instance.
        /// </summary>
        [DataMember]
        public int? SessionNo { get; set; }
        [DataMember]
        public bool? Precedes { get; set; }
        [DataMember]
        public bool IsAvailable { get; set; }
        [DataMember]
        public int Order { get; set; }


        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }
        [DataMember]
        public int CreatedBy { get; protected internal set; }
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }
        [DataMember]
        public int EditedBy { get; protected internal set; }
        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }
        [DataMember]
        public int? RecycledBy { get; protected internal set; }

        public EmergencyTeacherYardDutyAvailability()
        {
        }
    }
}
