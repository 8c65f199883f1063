/*
 * Pairs a serializable school-class model with its Archive_Class entity. The internal constructor
 * copies codes, names, faculty, board codes, order and the optional date span from the entity, and
 * keeps the entity. ShoolClassData writes the same fields back into that entity instance, and
 * RefreshIds reads its ID. Key, FacultyCode and FacultyName are model-only, and no shown code
 * fills the audit fields.
 */
using System;
using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_ClassesArchive
    {
        /// <summary>
        /// Entity backing this model, held so later reads of ShoolClassData update it instead of
        /// creating another.
        /// </summary>
        private Archive_Class schoolClass = null;

        /// <summary>
        /// Creates the entity on first read, then rewrites its fields from the model on every read.
        /// ID is not copied, so the entity's key stays as assigned.
        /// </summary>
        internal Archive_Class ShoolClassData
        {
            get
            {
                if (this.schoolClass == null) { this.schoolClass = new Archive_Class(); }
                this.schoolClass.Archive_TDID = this.TDArchiveID;
                this.schoolClass.FacultyID = this.FacultyID;
                this.schoolClass.Code = this.Code;
                this.schoolClass.Name = this.Name;
                this.schoolClass.SubjectCode = this.SubjectCode;
                this.schoolClass.SubjectName = this.SubjectName;
                this.schoolClass.Suffix = this.Suffix;
                this.schoolClass.BOSCode1 = this.BOSCode1;
                this.schoolClass.BOSCode2 = this.BOSCode2;
                this.schoolClass.BOSCode3 = this.BOSCode3;
                this.schoolClass.Order = this.Order;
                this.schoolClass.StartDate = this.StartDate;
                this.schoolClass.EndDate = this.EndDate;
                return this.schoolClass;
            }
        }

        /// <summary>
        /// These three have no DataMember and are not mapped to the entity, so they exist only on
        /// the in-memory model and are dropped from serialized output.
        /// </summary>
        public Guid Key { get; set; }
        public string FacultyCode { get; set; }
        public string FacultyName { get; set; }

        [DataMember]
        [Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        /// <summary>
        /// Nullable, so a class may have no faculty; null is copied through in both directions.
        /// </summary>
        [DataMember]
        public int? FacultyID { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string SubjectCode { get; set; }
        [DataMember]
        public string SubjectName { get; set; }
        [DataMember]
        public string Suffix { get; set; }
        [DataMember]
        public string BOSCode1 { get; set; }
        [DataMember]
        public string BOSCode2 { get; set; }
        [DataMember]
        public string BOSCode3 { get; set; }
        [DataMember]
        public int Order { get; set; }
        /// <summary>
        /// Both ends of the span are optional, and null values pass through to the entity
        /// unchanged.
        /// </summary>
        [DataMember]
        public DateTime? StartDate { get; set; }
        [DataMember]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Audit fields are settable only from inside the assembly or by subclasses. Neither the
        /// constructor nor ShoolClassData touches them.
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }
        [DataMember]
        public int CreatedBy { get; protected internal set; }
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }
        [DataMember]
        public int EditedBy { get; protected internal set; }
        [DataMember]
        public int? RecycledBy { get; internal set; }
        [DataMember]
        public DateTime? RecycledOn { get; internal set; }

        public TDS_ClassesArchive() : base() { }
        internal TDS_ClassesArchive(Archive_Class schoolClass)
        {
            this.ID = schoolClass.ID;
            this.TDArchiveID = schoolClass.Archive_TDID;
            this.FacultyID = schoolClass.FacultyID;
            this.Code = schoolClass.Code;
            this.Name = schoolClass.Name;
            this.SubjectCode = schoolClass.SubjectCode;
            this.SubjectName = schoolClass.SubjectName;
            this.Suffix = schoolClass.Suffix;
            this.BOSCode1 = schoolClass.BOSCode1;
            this.BOSCode2 = schoolClass.BOSCode2;
            this.BOSCode3 = schoolClass.BOSCode3;
            this.Order = schoolClass.Order;
            this.StartDate = schoolClass.StartDate;
            this.EndDate = schoolClass.EndDate;
            this.schoolClass = schoolClass;
        }

        /// <summary>
        /// The entity must already be held, from the internal constructor or a read of
        /// ShoolClassData.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = schoolClass.ID;
        }
    }
}
