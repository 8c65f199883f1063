/*
 * One candidate teacher for a replacement at a given TimeframeOrderNo. It holds identity and name
 * fields, eligibility and ranking values, the lesson they currently hold, and integer absence and
 * cancellation states with reason codes and names.
 */
namespace SelteRia.DBData.Primary.Model.Model
{
    public class TeacherReplacementAvailables
    {
        public int TeacherID { get; set; }

        public string TeacherCode { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string OtherNames { get; set; }

        /// <summary>
        /// Eligible, Priority, Index and IsEmergency are plain values set by whatever builds the
        /// row; no ordering is applied here.
        /// </summary>
        public bool Eligible { get; set; }

        public int Priority { get; set; }

        public int Index { get; set; }

        public bool IsEmergency { get; set; }

        public int Order { get; set; }

        public string FCode { get; set; }
        
        public string GCode { get; set; }

        public int TimeframeOrderNo { get; set; }

        public string LessonType { get; set; }

        public string LessonCode { get; set; }

        public string LessonName { get; set; }
        
        /// <summary>
        /// Absent and Cancelled are integers, each paired with a reason code and name, alongside
        /// the separate boolean Available.
        /// </summary>
        public int Absent { get; set; }

        public string AbsentReasonCode { get; set; }

        public string AbsentReasonName { get; set; }

        public int Cancelled { get; set; }
        
        public string CancelledReasonCode { get; set; }
        
        public string CancelledReasonName { get; set; }

        public bool Available { get; set; }

        public int EmergencyStatus { get; set; }

        public int CourseOrder { get; set; }

        public int SiteNo { get; set; }
    }
}
