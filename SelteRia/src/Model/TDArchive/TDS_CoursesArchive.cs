/*
 * Pairs a serializable course-placement model with its Archive_Course entity, which links an
 * optional teacher, room, class, faculty and class group to a site, row and order. The internal
 * constructor copies the entity's fields in, trimming GroupRowID, and keeps the entity. CourseData
 * writes the model's fields back into that same entity, and RefreshIds reads its ID.
 */
using System;
using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary;
namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_CoursesArchive
    {
        private Archive_Course course = null;

        /// <summary>
        /// Creates the entity on first read, then rewrites its fields from the model on every read.
        /// GroupRowID is written back as the model holds it, so it stays trimmed if it came through
        /// the constructor. ID is not copied.
        /// </summary>
        internal Archive_Course CourseData
        {
            get
            {
                if (this.course == null) { this.course = new Archive_Course(); }
                this.course.Archive_TDID = this.TDArchiveID;
                this.course.TeacherID = this.TeacherID;
                this.course.RoomID = this.RoomID;
                this.course.ClassID = this.ClassID;
                this.course.FacultyID = this.FacultyID;
                this.course.SiteNo = this.SiteNo;
                this.course.Row = this.Row;
                this.course.Key = this.Key;
                this.course.Order = this.Order;
                this.course.ClassGroupID = this.ClassGroupID;
                this.course.GroupRowID = this.GroupRowID;
                return this.course;
            }
        }

        [DataMember]
        [Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        /// <summary>
        /// All of these links are nullable and pass null through in both directions.
        /// </summary>
        [DataMember]
        public int? TeacherID { get; set; }
        [DataMember]
        public int? RoomID { get; set; }
        [DataMember]
        public int? ClassID { get; set; }
        [DataMember]
        public int? FacultyID { get; set; }
        [DataMember]
        public int SiteNo { get; set; }
        [DataMember]
        public int Row { get; set; }
        [DataMember]
        public int? ClassGroupID { get; set; }
        [DataMember]
        public string GroupRowID { get; set; }
        /// <summary>
        /// Has no DataMember, so it is left out of serialization, yet it is copied to and from the
        /// entity like the mapped fields.
        /// </summary>
        public Guid? Key { get; set; }
        [DataMember]
        public int Order { get; set; }

        public TDS_CoursesArchive() : base() { }

        internal TDS_CoursesArchive(Archive_Course course)
        {
            this.ID = course.ID;
            this.TDArchiveID = course.Archive_TDID;
            this.TeacherID = course.TeacherID;
            this.RoomID = course.RoomID;
            this.ClassID = course.ClassID;
            this.FacultyID = course.FacultyID;
            this.SiteNo = course.SiteNo;
            this.Row = course.Row;
            this.ClassGroupID = course.ClassGroupID;
            // Trims padding from the stored value; a null GroupRowID on the entity stays null.
            this.GroupRowID = course.GroupRowID?.Trim();
            this.Key = course.Key;
            this.Order = course.Order;
            this.course = course;
        }

        /// <summary>
        /// The entity must already be held, from the internal constructor or a read of CourseData.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = course.ID;
        }
    }
}
