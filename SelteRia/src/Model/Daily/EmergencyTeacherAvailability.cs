/*
 * Wraps one stored emergency-teacher availability record in a data-contract model. The constructor
 * that takes a record copies its fields in, cuts Date to midnight and marks the audit timestamps
 * as UTC, then keeps the record. Reading EmergencyTeacherAvailabilityData pushes the current
 * property values back into that same record, creating one if none is held, and returns it.
 * RefreshIDs copies the record's Id back into ID. TimetableDayCode and Order travel only in
 * serialized form and are never mapped to or from the record.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class EmergencyTeacherAvailability
    {
        /// <summary>
        /// Backing record shared by the Data getter and RefreshIDs. It is null after the
        /// parameterless constructor until the Data getter first runs.
        /// </summary>
        private DO_EmergencyTeacherAvailability emergencyTeacherAvailability;

        /// <summary>
        /// Each read overwrites every mapped field of the held record with the current property
        /// values and returns the same instance, so repeated reads give one object, not copies.
        /// Date is passed unchanged here, so a time part set on Date reaches the record.
        /// </summary>
        internal DO_EmergencyTeacherAvailability EmergencyTeacherAvailabilityData
        {
            get
            {
                if (emergencyTeacherAvailability == null)
                    emergencyTeacherAvailability = new DO_EmergencyTeacherAvailability();

                emergencyTeacherAvailability.Id = ID;
                emergencyTeacherAvailability.CalendarID = CalendarID;
                emergencyTeacherAvailability.Date = Date;
                emergencyTeacherAvailability.TimeframeOrderNo = TimeframeOrderNo;
                emergencyTeacherAvailability.EmergencyTeacherID = EmergencyTeacherID;
                emergencyTeacherAvailability.CalendarActivityTeacherID = CalendarActivityTeacherID;
                emergencyTeacherAvailability.CalendarActivityTimeframeID = CalendarActivityTimeframeID;
                emergencyTeacherAvailability.IsAvailable = IsAvailable;
                emergencyTeacherAvailability.AllDay = AllDay;
                emergencyTeacherAvailability.TimeframeIndexes = TimeframeIndexes;
                emergencyTeacherAvailability.CreatedOn = CreatedOn;
                emergencyTeacherAvailability.CreatedBy = CreatedBy;
                emergencyTeacherAvailability.EditedOn = EditedOn;
                emergencyTeacherAvailability.EditedBy = EditedBy;
                emergencyTeacherAvailability.RecycledOn = RecycledOn;
                emergencyTeacherAvailability.RecycledBy = RecycledBy;

                return emergencyTeacherAvailability;
            }
        }

        /// <summary>
        /// Becomes true as soon as the Data getter has been read once, since that getter creates
        /// the record.
        /// </summary>
        public bool HasData { get { return emergencyTeacherAvailability != null; } }

        /// <summary>
        /// Newtonsoft reads and writes this as "Id". Only the assembly or a subclass can set it.
        /// </summary>
        [DataMember]
        [Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; protected internal set; }
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public string TimetableDayCode { get; set; }
        [DataMember]
        public int EmergencyTeacherID { get; set; }
        [DataMember]
        public int? CalendarActivityTeacherID { get; set; }
        [DataMember]
        public int? CalendarActivityTimeframeID { get; set; }
        [DataMember]
        public int TimeframeOrderNo { get; set; }
        [DataMember]
        public bool IsAvailable { get; set; }
        [DataMember]
        public int Order { get; set; }
        [DataMember]
        public bool AllDay { get; set; }
        [DataMember]
        public long TimeframeIndexes { get; set; }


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

        public EmergencyTeacherAvailability()
        {
        }

        /// <summary>
        /// Throws NullReferenceException when given null. Runs the parameterless constructor first,
        /// then copies field by field.
        /// </summary>
        public EmergencyTeacherAvailability(DO_EmergencyTeacherAvailability emergencyTeacherAvailability)
            : this()
        {
            ID = emergencyTeacherAvailability.Id;
            CalendarID = emergencyTeacherAvailability.CalendarID;
            // Keeps only the day: a stored value at 14:30 becomes midnight of the same day.
            Date = emergencyTeacherAvailability.Date.Date;
            EmergencyTeacherID = emergencyTeacherAvailability.EmergencyTeacherID;
            CalendarActivityTeacherID = emergencyTeacherAvailability.CalendarActivityTeacherID;
            CalendarActivityTimeframeID = emergencyTeacherAvailability.CalendarActivityTimeframeID;
            TimeframeOrderNo = emergencyTeacherAvailability.TimeframeOrderNo;
            IsAvailable = emergencyTeacherAvailability.IsAvailable;
            AllDay = emergencyTeacherAvailability.AllDay;
            TimeframeIndexes = emergencyTeacherAvailability.TimeframeIndexes;
            // SpecifyKind only relabels the Kind as UTC and does not shift the clock value.
            CreatedOn = DateTime.SpecifyKind(emergencyTeacherAvailability.CreatedOn, DateTimeKind.Utc);
            CreatedBy = emergencyTeacherAvailability.CreatedBy;
            EditedOn = DateTime.SpecifyKind(emergencyTeacherAvailability.EditedOn, DateTimeKind.Utc);
            EditedBy = emergencyTeacherAvailability.EditedBy;
            // A null RecycledOn stays null instead of being relabeled.
            RecycledOn = emergencyTeacherAvailability.RecycledOn != null ? DateTime.SpecifyKind(emergencyTeacherAvailability.RecycledOn.Value, DateTimeKind.Utc) : null;
            RecycledBy = emergencyTeacherAvailability.RecycledBy;

            // Holding the record lets the Data getter update it in place instead of building a new
            // one.
            this.emergencyTeacherAvailability = emergencyTeacherAvailability;
        }
        /// <summary>
        /// Needs a held record. On an instance made with the parameterless constructor, this throws
        /// until the Data getter has been read.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = emergencyTeacherAvailability.Id;
        }
    }
}
