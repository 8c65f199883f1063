/*
 * Extends TeacherDetail with a status message, availability and emergency flags, a state type and
 * several totals for one teacher. Each constructor only forwards its argument to the matching base
 * constructor. As a result, StatusMessage stays null and every flag and total declared here stays
 * false or zero until a caller sets it.
 */
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    public class TeacherStatusDetails : TeacherDetail
    {

        public string StatusMessage { get; set; }

        public bool IsAvailable { get; set; }

        public bool CanNotUse { get; set; }

        public bool IsEmergency { get; set; }

        public int StateType { get; set; }

        public int TotalReplacements { get; set; }

        public int TotalAbsences { get; set; }
        public int TotalStudentsMovedIn { get; set; }
        public int TotalStudentsMovedOut { get; set; }
        public int TotalRoomChanges { get; set; }

        public TeacherStatusDetails() : base()
        {
        }

        /// <summary>
        /// archiveDetail defaults to null, so callers without an archive record can pass only the
        /// DO.
        /// </summary>
        public TeacherStatusDetails(SelteRia.DBData.Primary.Model.DO_TeacherDetail teacherDetail, Archive_Teacher archiveDetail = null ) : base(teacherDetail,archiveDetail)
        {
        }

        public TeacherStatusDetails(SelteRia.DBData.Primary.Model.DO_EmergencyTeacher teacherDetail) : base(teacherDetail)
        {
        }
    }
}
