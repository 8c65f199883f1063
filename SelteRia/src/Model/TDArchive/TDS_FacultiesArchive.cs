/*
 * Pairs a serializable faculty model with its Archive_Faculty entity, including an optional
 * faculty group and a decimal load limit. The internal constructor copies the entity's fields in
 * and keeps the entity. FacultiesData writes them back to the same entity, and RefreshIds copies
 * its ID.
 */
using System;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_FacultiesArchive
    {
        /// <summary>
        /// Holds the faculty entity despite its name.
        /// </summary>
        private Archive_Faculty course = null;

        /// <summary>
        /// Creates the entity on first read and rewrites its fields on every read; ID is not
        /// copied.
        /// </summary>
        internal Archive_Faculty FacultiesData
        {
            get
            {
                if (this.course == null) { this.course = new Archive_Faculty(); }
                this.course.Archive_TDID = this.TDArchiveID;
                // The null test yields the same value either way: null stays null, and any other
                // group ID is copied.
                this.course.FacultyGroupID = this.FacultyGroupID == null ? null : this.FacultyGroupID;
                this.course.Code = this.Code;
                this.course.Name = this.Name;
                this.course.LoadLimit = this.LoadLimit;
                this.course.Order = this.Order;
                return this.course;
            }
        }

        /// <summary>
        /// Has no DataMember and is not mapped to the entity, so it lives only on the in-memory
        /// model.
        /// </summary>
        public Guid Key { get; set; }

        [DataMember]
        [Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public int? FacultyGroupID { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public decimal LoadLimit { get; set; }
        [DataMember]
        public int Order { get; set; }

        public TDS_FacultiesArchive() : base() { }
        internal TDS_FacultiesArchive(Archive_Faculty course)
        {
            this.ID = course.ID;
            this.TDArchiveID = course.Archive_TDID;
            this.FacultyGroupID = course.FacultyGroupID;
            this.Code = course.Code;
            this.Name = course.Name;
            this.LoadLimit = course.LoadLimit;
            this.Order = course.Order;
            this.course = course;
        }

        /// <summary>
        /// Requires the entity to be held, from the internal constructor or a read of
        /// FacultiesData.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = course.ID;
        }
    }
}
