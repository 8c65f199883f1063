/*
 * Pairs a serializable faculty-group model with its Archive_FacultyGroup entity. The internal
 * constructor copies code, name and order in and keeps the entity. FacultyGroupsData writes them
 * back to that entity, and RefreshIds copies its ID.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_FacultyGroupsArchive
    {
        private Archive_FacultyGroup facultyGroups = null;

        /// <summary>
        /// Creates the entity on first read, then overwrites its code, name, order and archive link
        /// on every read, returning the same instance; ID is not copied.
        /// </summary>
        internal Archive_FacultyGroup FacultyGroupsData
        {
            get
            {
                if (this.facultyGroups == null) { this.facultyGroups = new Archive_FacultyGroup(); }
                this.facultyGroups.Archive_TDID = this.TDArchiveID;
                this.facultyGroups.Code = this.Code;
                this.facultyGroups.Name = this.Name;
                this.facultyGroups.Order = this.Order;
                return this.facultyGroups;
            }
        }

        [DataMember]
        [Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Order { get; set; }

        public TDS_FacultyGroupsArchive() : base() { }
        internal TDS_FacultyGroupsArchive(Archive_FacultyGroup facultyGroups)
        {
            this.ID = facultyGroups.ID;
            this.TDArchiveID = facultyGroups.Archive_TDID;
            this.Code = facultyGroups.Code;
            this.Name = facultyGroups.Name;
            this.Order = facultyGroups.Order;
            this.facultyGroups = facultyGroups;
        }

        /// <summary>
        /// Requires the entity to be held, from the internal constructor or a read of
        /// FacultyGroupsData.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = facultyGroups.ID;
        }
    }
}
