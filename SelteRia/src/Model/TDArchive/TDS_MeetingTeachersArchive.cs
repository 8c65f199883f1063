/*
 * Holds one archived meeting-to-teacher link as a serializable pair of IDs: the internal
 * constructor copies MeetingID and TeacherID from an Archive_MeetingTeacher and keeps it, and
 * MeetingTeachersData writes both back onto that entity, or onto a new one when the parameterless
 * constructor was used.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_MeetingTeachersArchive
    {
        Archive_MeetingTeacher meetingTeachers;

        [DataMember]
        public int MeetingID { get; set; }
        [DataMember]
        public int TeacherID { get; set; }
        public TDS_MeetingTeachersArchive() { }

        internal TDS_MeetingTeachersArchive(Archive_MeetingTeacher meetingTeachers)
        {
            this.MeetingID = meetingTeachers.MeetingID;
            this.TeacherID = meetingTeachers.TeacherID;
            this.meetingTeachers = meetingTeachers;
        }

        /// <summary>
        /// Both IDs are rewritten on every read, so the returned entity always matches the current
        /// property values.
        /// </summary>
        internal Archive_MeetingTeacher MeetingTeachersData
        {
            get
            {
                if (this.meetingTeachers == null)
                {
                    this.meetingTeachers = new Archive_MeetingTeacher();
                }
                this.meetingTeachers.MeetingID = this.MeetingID;
                this.meetingTeachers.TeacherID = this.TeacherID;
                return this.meetingTeachers;
            }
        }
    }
}
