/*
 * Holds one archived student-lesson row as a serializable contract: the internal constructor
 * copies the student, the class ID and code, the roll-class code, the lesson type and the order
 * from an Archive_StudentLesson and keeps it, StudentLessonsData writes these back onto that
 * entity or a new one, and RefreshIds reads the stored ID back afterwards.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_StudentLessonsArchive
    {
        Archive_StudentLesson studentLessons;
        /// <summary>
        /// Key has no DataMember, so it is not serialized, and this class never sets it.
        /// </summary>
        public System.Guid Key { get; set; }

        [DataMember, JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public int StudentID { get; set; }
        /// <summary>
        /// Nullable; null is copied both ways unchanged.
        /// </summary>
        [DataMember]
        public Nullable<int> ClassID { get; set; }
        /// <summary>
        /// ClassCode and RollClassCode are plain text copied alongside the IDs; nothing here checks
        /// them against ClassID.
        /// </summary>
        [DataMember]
        public string ClassCode { get; set; }
        [DataMember]
        public string RollClassCode { get; set; }
        [DataMember]
        public string LessonType { get; set; }
        [DataMember]
        public int Order { get; set; }
        public TDS_StudentLessonsArchive() { }

        internal TDS_StudentLessonsArchive(Archive_StudentLesson studentLessons)
        {
            this.ID = studentLessons.ID;
            this.TDArchiveID = studentLessons.Archive_TDID;
            this.StudentID = studentLessons.StudentID;
            this.ClassID = studentLessons.ClassID;
            this.ClassCode = studentLessons.ClassCode;
            this.RollClassCode = studentLessons.RollClassCode;
            this.LessonType = studentLessons.LessonType;
            this.Order = studentLessons.Order;
            this.studentLessons = studentLessons;
        }

        /// <summary>
        /// Each read rewrites every column except ID on the kept or new entity and returns that
        /// instance.
        /// </summary>
        internal Archive_StudentLesson StudentLessonsData
        {
            get
            {
                if (this.studentLessons == null)
                {
                    this.studentLessons = new Archive_StudentLesson();
                }
                this.studentLessons.Archive_TDID = this.TDArchiveID;
                this.studentLessons.StudentID = this.StudentID;
                this.studentLessons.ClassID = this.ClassID;
                this.studentLessons.ClassCode = this.ClassCode;
                this.studentLessons.RollClassCode = this.RollClassCode;
                this.studentLessons.LessonType = this.LessonType;
                this.studentLessons.Order = this.Order;
                return this.studentLessons;
            }
        }
        /// <summary>
        /// Needs studentLessons set first, by the entity constructor or a StudentLessonsData read,
        /// or it throws NullReferenceException.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = this.studentLessons.ID;
        }
    }
}
