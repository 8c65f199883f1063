/*
 * Holds one archived room-unavailability row as a serializable contract: the internal constructor
 * copies room, period and reason from an Archive_RoomUnavailable and keeps it, and
 * RoomUnavailablesData writes those three values back onto that entity or a new one.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_RoomUnavailablesArchive
    {
        /// <summary>
        /// Kept so that RoomUnavailablesData updates the instance it was read from.
        /// </summary>
        Archive_RoomUnavailable roomUnavailables;

        [DataMember]
        public int RoomID { get; set; }
        [DataMember]
        public int PeriodID { get; set; }
        [DataMember]
        public int FacultyID { get; set; }
        [DataMember]
        public string Reason { get; set; }
        public TDS_RoomUnavailablesArchive() { }

        internal TDS_RoomUnavailablesArchive(Archive_RoomUnavailable roomUnavailables)
        {
            this.RoomID = roomUnavailables.RoomID;
            this.PeriodID = roomUnavailables.PeriodID;
            this.Reason = roomUnavailables.Reason;
            this.roomUnavailables = roomUnavailables;
        }

        /// <summary>
        /// Only RoomID, PeriodID and Reason reach the entity; each read overwrites them with the
        /// current property values.
        /// </summary>
        internal Archive_RoomUnavailable RoomUnavailablesData
        {
            get
            {
                if (this.roomUnavailables == null)
                {
                    this.roomUnavailables = new Archive_RoomUnavailable();
                }
                this.roomUnavailables.RoomID = this.RoomID;
                this.roomUnavailables.PeriodID = this.PeriodID;
                this.roomUnavailables.Reason = this.Reason;
                return this.roomUnavailables;
            }
        }
    }
}
