/*
 * Serializable record that pairs a student ID with string From, To and At values and an activity
 * room code and teacher code. Every property is a DataMember, so all six are written and read by
 * the data contract serializer. Strings default to null and the ID defaults to 0.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.StaffStudentAP
{
    [DataContract]
    public class RollStudent
    {
        [DataMember]
        public int StudentID { get; set; } = 0;
        [DataMember]
        public string From { get; set; } = null;
        [DataMember]
        public string To { get; set; } = null;
        [DataMember]
        public string ActivityRoomCode { get; set; } = null;
        [DataMember]
        public string ActivityTeacherCode { get; set; } = null;
        [DataMember]
        public string At { get; set; } = null;
    }
}
