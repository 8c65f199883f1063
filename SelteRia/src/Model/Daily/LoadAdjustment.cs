/*
 * Wraps one stored load-adjustment record for a teacher on a date in a data-contract model. The
 * constructor that takes a record copies its fields in, cuts Date to midnight, marks the audit
 * timestamps as UTC and keeps the record. Reading LoadAdjustmentData writes current values back
 * into that record, creating one if needed, and returns it. RefreshIDs copies the record's Id back
 * into ID. ID and the content fields have public setters, while the audit fields can be set only
 * inside the assembly or by subclasses.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class LoadAdjustment
    {
        /// <summary>
        /// Null after the parameterless constructor until LoadAdjustmentData is first read.
        /// </summary>
        private DO_LoadAdjustment loadAdjustment;
        /// <summary>
        /// Overwrites the held record on every read and returns that same instance. Date is passed
        /// with whatever time part it holds.
        /// </summary>
        internal DO_LoadAdjustment LoadAdjustmentData
        {
            get
            {
                if (loadAdjustment == null)
                    loadAdjustment = new DO_LoadAdjustment();

                loadAdjustment.Id = ID;
                loadAdjustment.CalendarID = CalendarID;
                loadAdjustment.Date = Date;
                loadAdjustment.TeacherCode = TeacherCode;
                loadAdjustment.Count = Count;
                loadAdjustment.Notes = Notes;
                loadAdjustment.CreatedOn = CreatedOn;
                loadAdjustment.CreatedBy = CreatedBy;
                loadAdjustment.EditedOn = EditedOn;
                loadAdjustment.EditedBy = EditedBy;
                loadAdjustment.RecycledOn = RecycledOn;
                loadAdjustment.RecycledBy = RecycledBy;

                return loadAdjustment;
            }
        }

        /// <summary>
        /// Public, and becomes true once LoadAdjustmentData has been read, since the getter creates
        /// the record.
        /// </summary>
        public bool HasData { get { return loadAdjustment != null; } }

        [DataMember]
        [JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public string TeacherCode { get; set; }
        /// <summary>
        /// Decimal, so a fractional adjustment such as 0.5 survives the round trip unchanged.
        /// </summary>
        [DataMember]
        public decimal Count { get; set; }
        [DataMember]
        public string Notes { get; set; }


        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }
        [DataMember]
        public int CreatedBy { get; protected internal set; }
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }
        [DataMember]
        public int EditedBy { get; protected internal set; }
        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }
        [DataMember]
        public int? RecycledBy { get; protected internal set; }

        public LoadAdjustment()
        {
        }

        /// <summary>
        /// Throws NullReferenceException when given null. Runs the parameterless constructor first.
        /// </summary>
        public LoadAdjustment(DO_LoadAdjustment loadAdjustment)
            : this()
        {
            ID = loadAdjustment.Id;
            CalendarID = loadAdjustment.CalendarID;
            // Keeps only the day part of the stored date.
            Date = loadAdjustment.Date.Date;
            TeacherCode = loadAdjustment.TeacherCode;
            Count = loadAdjustment.Count;
            Notes = loadAdjustment.Notes;
            CreatedOn = DateTime.SpecifyKind(loadAdjustment.CreatedOn, DateTimeKind.Utc);
            CreatedBy = loadAdjustment.CreatedBy;
            EditedOn = DateTime.SpecifyKind(loadAdjustment.EditedOn, DateTimeKind.Utc);
            EditedBy = loadAdjustment.EditedBy;
            // Null stays null. Otherwise the value is relabeled as UTC without being shifted.
            RecycledOn = loadAdjustment.RecycledOn != null ? DateTime.SpecifyKind(loadAdjustment.RecycledOn.Value, DateTimeKind.Utc) : null;
            RecycledBy = loadAdjustment.RecycledBy;

            this.loadAdjustment = loadAdjustment;
        }
        /// <summary>
        /// Throws when no record is held, so use the constructor that takes a record, or read
        /// LoadAdjustmentData, first.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = loadAdjustment.Id;
        }
    }
}
