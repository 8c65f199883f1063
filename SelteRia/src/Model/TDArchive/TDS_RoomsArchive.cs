/*
 * Holds one archived room row as a serializable contract: the internal constructor copies its
 * columns (code, name, notes, site, seats, order and RoomKey) and keeps the entity, RoomData
 * writes them back onto that entity or a new one, and RefreshIds copies the stored ID back once
 * the entity has one.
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
    public class TDS_RoomsArchive
    {
        /// <summary>
        /// The same instance is returned by every RoomData read.
        /// </summary>
        Archive_Room room;

        /// <summary>
        /// Named "Id" in Json.NET output and ID for the data-contract serializer.
        /// </summary>
        [DataMember, JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Notes { get; set; }
        [DataMember]
        public int SiteNo { get; set; }
        [DataMember]
        public int Seats { get; set; }
        [DataMember]
        public int Order { get; set; }
        /// <summary>
        /// Nullable Guid, copied as is both ways, null included.
        /// </summary>
        [DataMember]
        public Nullable<System.Guid> RoomKey { get; set; }
        public TDS_RoomsArchive() { }

        internal TDS_RoomsArchive(Archive_Room room)
        {
            this.ID = room.ID;
            this.TDArchiveID = room.Archive_TDID;
            this.Code = room.Code;
            this.Name = room.Name;
            this.Notes = room.Notes;
            this.SiteNo = room.SiteNo;
            this.Seats = room.Seats;
            this.Order = room.Order;
            this.RoomKey = room.RoomKey;
            this.room = room;
        }

        /// <summary>
        /// ID is not pushed to the entity, so a newly created entity keeps ID 0 until it is stored.
        /// </summary>
        internal Archive_Room RoomData
        {
            get
            {
                if (this.room == null)
                {
                    this.room = new Archive_Room();
                }
                this.room.Archive_TDID = this.TDArchiveID;
                this.room.Code = this.Code;
                this.room.Name = this.Name;
                this.room.Notes = this.Notes;
                this.room.SiteNo = this.SiteNo;
                this.room.Seats = this.Seats;
                this.room.Order = this.Order;
                this.room.RoomKey = this.RoomKey;
                return this.room;
            }
        }
        /// <summary>
        /// Throws NullReferenceException if room was never set by the entity constructor or a
        /// RoomData read.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = this.room.ID;
        }
    }
}
