/*
 * Extends TDS_Teacher for an archived teacher: the internal constructor passes the linked teacher
 * and its person to the base and keeps the Archive_Teacher, TeacherData writes the archive IDs and
 * the base's TeacherData onto that entity, and RefreshIds copies the stored ID back.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_TeachersArchive : TDS_Teacher
    {
        Archive_Teacher teacher;
        public System.Guid Key { get; set; }

        /// <summary>
        /// The new keyword hides the base class's ID, so code holding this object as TDS_Teacher
        /// sees the base value instead; only code in this assembly or derived types can set it.
        /// </summary>
        [DataMember]
        public new int ID { get; protected internal set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public int TeacherID { get; set; }
        public TDS_TeachersArchive() { }

        /// <summary>
        /// teacher.Teacher must be loaded, since it and its Person are passed to the base
        /// constructor; a null Teacher throws NullReferenceException before this body runs.
        /// </summary>
        internal TDS_TeachersArchive(Archive_Teacher teacher) : base(teacher.Teacher.Person, teacher.Teacher, false)
        {
            this.ID = teacher.ID;
            this.TDArchiveID = teacher.Archive_TDID;
            this.TeacherID = teacher.TeacherID;
            this.teacher = teacher;
        }

        /// <summary>
        /// Hides the base TeacherData, which it reads through base.TeacherData to set the entity's
        /// Teacher navigation.
        /// </summary>
        internal Archive_Teacher TeacherData
        {
            get
            {
                if (this.teacher == null)
                {
                    this.teacher = new Archive_Teacher();
                }
                this.teacher.Archive_TDID = this.TDArchiveID;
                this.teacher.TeacherID = this.TeacherID;
                this.teacher.Teacher = base.TeacherData;
                return this.teacher;
            }
        }
        /// <summary>
        /// Needs teacher set by the entity constructor or a TeacherData read first, or it throws
        /// NullReferenceException.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = this.teacher.ID;
        }
    }
}
