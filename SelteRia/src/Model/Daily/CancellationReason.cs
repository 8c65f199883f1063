/*
 * Moves one cancellation reason, with its code, name and order, between callers and a
 * DO_CancellationReason record. SchoolID and CalendarID are nullable and pass through unchanged in
 * both directions. The record constructor copies the record in and keeps it, Data copies the
 * fields back onto that record or a new one, and RefreshIDs reads the saved Id back.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class CancellationReason
    {
        [JsonProperty("Id")] [DataMember] public int ID { get; set; }
        /// <summary>
        /// Null values are copied as null to and from the record. No default is substituted.
        /// </summary>
        [DataMember] public int? SchoolID { get; set; }
        [DataMember] public int? CalendarID { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int Order { get; set; }
        /// <summary>
        /// The audit values have protected internal setters, so outside code can read them but
        /// cannot assign them.
        /// </summary>
        [DataMember] public DateTime CreatedOn { get; protected internal set; }
        [DataMember] public int CreatedBy { get; protected internal set; }
        [DataMember] public DateTime EditedOn { get; protected internal set; }
        [DataMember] public int EditedBy { get; protected internal set; }
        [DataMember] public DateTime? RecycledOn { get; protected internal set; }
        [DataMember] public int? RecycledBy { get; protected internal set; }
        private DO_CancellationReason cancellationReason;
        /// <summary>
        /// Each read writes every field onto the one held record and returns it. Reading Data also
        /// makes HasData true.
        /// </summary>
        internal DO_CancellationReason CancellationReasonData
        {
            get
            {
                if (cancellationReason == null)
                {
                    cancellationReason = new DO_CancellationReason();
                }
                cancellationReason.Id = ID;
                cancellationReason.SchoolID = SchoolID;
                cancellationReason.CalendarID = CalendarID;
                cancellationReason.Code = Code;
                cancellationReason.Name = Name;
                cancellationReason.Order = Order;
                cancellationReason.CreatedOn = CreatedOn;
                cancellationReason.CreatedBy = CreatedBy;
                cancellationReason.EditedOn = EditedOn;
                cancellationReason.EditedBy = EditedBy;
                cancellationReason.RecycledOn = RecycledOn;
                cancellationReason.RecycledBy = RecycledBy;
                return cancellationReason;
            }
        }
        public bool HasData
        {
            get
            {
                return cancellationReason != null;
            }
        }
        public CancellationReason()
        {
        }
        /// <summary>
        /// Timestamps from the record are marked UTC with SpecifyKind, which leaves their values as
        /// they are.
        /// </summary>
        public CancellationReason(DO_CancellationReason cancellationReason) : this()
        {
            ID = cancellationReason.Id;
            SchoolID = cancellationReason.SchoolID;
            CalendarID = cancellationReason.CalendarID;
            Code = cancellationReason.Code;
            Name = cancellationReason.Name;
            Order = cancellationReason.Order;
            CreatedOn = DateTime.SpecifyKind(cancellationReason.CreatedOn, DateTimeKind.Utc);
            CreatedBy = cancellationReason.CreatedBy;
            EditedOn = DateTime.SpecifyKind(cancellationReason.EditedOn, DateTimeKind.Utc);
            EditedBy = cancellationReason.EditedBy;
            RecycledOn = cancellationReason.RecycledOn == null ? null : DateTime.SpecifyKind(cancellationReason.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = cancellationReason.RecycledBy;
            this.cancellationReason = cancellationReason;
        }
        /// <summary>
        /// Throws if no record has been held yet. Use it only after the record constructor or a
        /// read of Data.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = cancellationReason.Id;
        }
    }
}
