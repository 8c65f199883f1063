/*
 * Serializable description of one teacher's timeframe slot. It holds an order number and index,
 * the lesson, absence and cancellation markers with reason codes and names, an availability flag,
 * an emergency status, a course order and a site number. Absent and Cancelled are ints rather than
 * bools, so they are not limited to two values.
 */
using System;
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class TeacherTimeframeDetailItem
    {
        [DataMember]
        public int TimeframeOrderNo { get; set; }

        [DataMember]
        public string LessonType { get; set; }

        [DataMember]
        public string LessonCode { get; set; }

        [DataMember]
        public string LessonName { get; set; }

        [DataMember]
        public int Absent { get; set; }

        [DataMember]
        public string AbsentReasonCode { get; set; }

        [DataMember]
        public string AbsentReasonName { get; set; }

        [DataMember]
        public int Cancelled { get; set; }

        [DataMember]
        public string CancelledReasonCode { get; set; }

        [DataMember]
        public string CancelledReasonName { get; set; }

        [DataMember]
        public bool Available { get; set; }
        /// <summary>
        /// A plain int with no enum attached, so the meaning of each value rests on whoever sets
        /// it.
        /// </summary>
        [DataMember]
        public int EmergencyStatus { get; set; }
        [DataMember]
        public int Index { get; set; }
        [DataMember]
        public int CourseOrder { get; set; }

        [DataMember]
        public int SiteNo { get; set; }
    }
}
