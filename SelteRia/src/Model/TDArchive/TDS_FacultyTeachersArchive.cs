/*
 * Pairs a serializable faculty-to-teacher link with its Archive_FacultyTeacher entity. The link is
 * made of the two IDs only, with no ID or archive reference of its own, so the class has no
 * RefreshIds.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_FacultyTeachersArchive
    {
        private Archive_FacultyTeacher facultyTeachers = null;

        /// <summary>
        /// Creates the entity on first read, then copies both IDs onto it on every read and returns
        /// the same instance.
        /// </summary>
        internal Archive_FacultyTeacher FacultyTeachersData
        {
            get
            {
                if (this.facultyTeachers == null) { this.facultyTeachers = new Archive_FacultyTeacher(); }
                this.facultyTeachers.FacultyID = this.FacultyID;
                this.facultyTeachers.TeacherID = this.TeacherID;
                return this.facultyTeachers;
            }
        }

        [DataMember]
        public int FacultyID { get; set; }
        [DataMember]
        public int TeacherID { get; set; }

        public TDS_FacultyTeachersArchive() : base() { }
        internal TDS_FacultyTeachersArchive(Archive_FacultyTeacher facultyTeachers)
        {
            this.FacultyID = facultyTeachers.FacultyID;
            this.TeacherID = facultyTeachers.TeacherID;
            this.facultyTeachers = facultyTeachers;
        }
    }
}
