/*
 * A serializable set of independent yes/no flags, one per category of settings or details; nothing
 * in the class checks or combines them.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model
{
    [DataContract]
    public class DO_ImportOptions
    {
        [DataMember]
        public bool CalendarSettings { get; set; }
        [DataMember]
        public bool UnsupervisedClasses { get; set; }
        [DataMember]
        public bool TeacherAbsenceReasons { get; set; }
        [DataMember]
        public bool LessonCancellationReasons { get; set; }
        [DataMember]
        public bool RoomAvailabilityReasons { get; set; }
        [DataMember]
        public bool TeacherDetails { get; set; }
        [DataMember]
        public bool EmergencyTeacherDetails { get; set; }
    }
}
