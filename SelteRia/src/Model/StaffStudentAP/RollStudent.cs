/*
 * Data contract record for one student's roll entry, with an integer student ID and the From, To,
 * At, activity room code and activity teacher code values all held as strings.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.StaffStudentAP
{
    [DataContract]
    public class RollStudent
    {
        [DataMember]
        public int StudentID { get; set; }

        [DataMember]
        public string From { get; set; }

        [DataMember]
        public string To { get; set; }

        [DataMember]
        public string ActivityRoomCode { get; set; }

        [DataMember]
        public string ActivityTeacherCode { get; set; }

        [DataMember]
        public string At { get; set; }
    }
}
