/*
 * Holds one archived timetable-edit row as a serializable contract: the internal constructor
 * copies period, class group, type, row and code from an Archive_TimetableEdit and keeps it,
 * TimetableEditsData writes them back onto that entity or a new one, and RefreshIds copies the
 * stored ID back once it exists.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_TimetableEditsArchive
    {
        Archive_TimetableEdit timetableEdits;

        /// <summary>
        /// With no JsonProperty here, Json.NET writes this member as "ID", not "Id".
        /// </summary>
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public int PeriodID { get; set; }
        [DataMember]
        public int ClassGroupID { get; set; }
        [DataMember]
        public string Type { get; set; }
        /// <summary>
        /// Row is an integer copied both ways unchanged.
        /// </summary>
        [DataMember]
        public int Row { get; set; }
        [DataMember]
        public string Code { get; set; }
        public TDS_TimetableEditsArchive() { }

        internal TDS_TimetableEditsArchive(Archive_TimetableEdit timetableEdits)
        {
            this.ID = timetableEdits.ID;
            this.TDArchiveID = timetableEdits.Archive_TDID;
            this.PeriodID = timetableEdits.PeriodID;
            this.ClassGroupID = timetableEdits.ClassGroupID;
            this.Type = timetableEdits.Type;
            this.Row = timetableEdits.Row;
            this.Code = timetableEdits.Code;
            this.timetableEdits = timetableEdits;
        }

        /// <summary>
        /// ID is not written; a newly created entity keeps ID 0 until it is stored, and then
        /// RefreshIds picks it up.
        /// </summary>
        internal Archive_TimetableEdit TimetableEditsData
        {
            get
            {
                if (this.timetableEdits == null)
                {
                    this.timetableEdits = new Archive_TimetableEdit();
                }
                this.timetableEdits.Archive_TDID = this.TDArchiveID;
                this.timetableEdits.PeriodID = this.PeriodID;
                this.timetableEdits.ClassGroupID = this.ClassGroupID;
                this.timetableEdits.Type = this.Type;
                this.timetableEdits.Row = this.Row;
                this.timetableEdits.Code = this.Code;
                return this.timetableEdits;
            }
        }
        /// <summary>
        /// Throws NullReferenceException if timetableEdits was never set by the entity constructor
        /// or a TimetableEditsData read.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = this.timetableEdits.ID;
        }
    }
}
