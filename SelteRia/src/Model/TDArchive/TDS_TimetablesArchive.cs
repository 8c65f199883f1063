/*
 * Holds one archived timetable cell as a serializable contract linking a period and roll class to
 * an optional class, room and teacher. The internal constructor copies these IDs and GroupRowID
 * from an Archive_Timetable and keeps the entity. TimetablesData writes them back onto that
 * entity, or a new one after parameterless construction, and returns it, and RefreshIds copies the
 * stored ID back once it has been assigned.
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
    public class TDS_TimetablesArchive
    {
        Archive_Timetable timetables;

        /// <summary>
        /// With no JsonProperty, Json.NET writes this member as "ID".
        /// </summary>
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public int PeriodID { get; set; }
        [DataMember]
        public int RollClassID { get; set; }
        /// <summary>
        /// ClassID, RoomID and TeacherID are nullable, and null passes through in both directions;
        /// PeriodID and RollClassID always carry a value.
        /// </summary>
        [DataMember]
        public Nullable<int> ClassID { get; set; }
        [DataMember]
        public Nullable<int> RoomID { get; set; }
        [DataMember]
        public Nullable<int> TeacherID { get; set; }
        /// <summary>
        /// Text value copied both ways unchanged.
        /// </summary>
        [DataMember]
        public string GroupRowID { get; set; }
        public TDS_TimetablesArchive() { }

        /// <summary>
        /// The parameter is a timetable record.
        /// </summary>
        internal TDS_TimetablesArchive(Archive_Timetable timetable)
        {
            // Keeps the passed entity, so a later TimetablesData read updates it instead of
            // creating a new row.
            this.ID = timetable.ID;
            this.TDArchiveID = timetable.Archive_TDID;
            this.PeriodID = timetable.PeriodID;
            this.RollClassID = timetable.RollClassID;
            this.ClassID = timetable.ClassID;
            this.RoomID = timetable.RoomID;
            this.TeacherID = timetable.TeacherID;
            this.GroupRowID = timetable.GroupRowID;
            this.timetables = timetable;
        }

        /// <summary>
        /// Every column except ID is rewritten on each read.
        /// </summary>
        internal Archive_Timetable TimetablesData
        {
            get
            {
                if (this.timetables == null)
                {
                    this.timetables = new Archive_Timetable();
                }
                this.timetables.Archive_TDID = this.TDArchiveID;
                this.timetables.PeriodID = this.PeriodID;
                this.timetables.RollClassID = this.RollClassID;
                this.timetables.ClassID = this.ClassID;
                this.timetables.RoomID = this.RoomID;
                this.timetables.TeacherID = this.TeacherID;
                this.timetables.GroupRowID = this.GroupRowID;
                return this.timetables;
            }
        }
        /// <summary>
        /// Needs timetables set first, by the entity constructor or a TimetablesData read, or it
        /// throws NullReferenceException.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = this.timetables.ID;
        }
    }
}
