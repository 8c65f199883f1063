using System;
using System.Linq;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using DBModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.ScheduledTasks
{
    /// <summary>
    /// Business object for one scheduled task occurrence, mapped to and from a Tasks_Occurrence
    /// record and serialised through its data contract.
    /// </summary>
    [DataContract]
    public class Occurrence
    {
        private DBModel.Tasks_Occurrence occurrence;
        /// <summary>
        /// Each read copies every mapped property onto the cached record, so callers always get
        /// current values; ID is never copied, so the record keeps its own key.
        /// </summary>
        internal DBModel.Tasks_Occurrence OccurrenceData
        {
            get
            {
                if (occurrence == null)
                {
                    //If occurrence is not yet set, create new secondary object
                    occurrence = new DBModel.Tasks_Occurrence();
                }

                // Make sure properties are up-to-date with values of the primary object
                occurrence.TaskID = TaskID;
                occurrence.Date = Date;
                occurrence.Days = Days;
                // RepeatType.None is stored as null rather than 0, so a record read back with null
                // maps to None again in the record constructor.
                occurrence.Repeat = Repeat == RepeatType.None ? null : (int)Repeat;
                occurrence.EndDate = EndDate;
                occurrence.EndNumber = EndNumber;
                occurrence.TimeZone = TimeZone;
                occurrence.CreatedBy = CreatedBy;
                occurrence.CreatedOn = CreatedOn;
                occurrence.EditedOn = EditedOn;
                occurrence.EditedBy = EditedBy;
                occurrence.RecycledBy = RecycledBy;
                occurrence.RecycledOn = RecycledOn;

                // Return the secondary object, from within the interface the secondary object and
                // all of the property values seemless match the primary object
                return occurrence;
            }
        }

        /// <summary>
        /// True only after OccurrenceData has been read at least once; the record constructor does
        /// not set the cached field.
        /// </summary>
        public bool HasData => occurrence != null;

        #region Properties
        [DataMember]
        public int ID { get; protected internal set; } //With a protected setter, this property could be coppied and data-mapper updated when it is saved
        [DataMember]
        public int TaskID { get; protected internal set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public int? Days { get; set; } //This stores which days of the week are selected
        [DataMember]
        public RepeatType Repeat { get; set; } = RepeatType.None;
        [DataMember]
        public DateTime? EndDate { get; set; }
        [DataMember]
        public int? EndNumber { get; set; }
        [DataMember]
        public string TimeZone { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; } //With a protected setter, this property could be coppied and data-mapper updated when it is saved
        [DataMember]
        public int CreatedBy { get; protected internal set; }
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }
        [DataMember]
        public int EditedBy { get; protected internal set; }
        [DataMember]
        public int? RecycledBy { get; internal set; } = null; //This forces recycling to pass though the interface and the programmer cannot miss this BL update
        [DataMember]
        public DateTime? RecycledOn { get; internal set; } = null; //This forces recycling to pass though the interface and the programmer cannot miss this BL update
        #endregion Properties

        public Occurrence() //The default constructor is for new business object instances
        {
            //Business layer can set default ie: EmployeeNumber = 0; or Active = true; or UserRoleCD = "ADM";
            //If default constructors set too many default (this) store internally in the business layer and update as properties changes 
        }
        /// <summary>
        /// The specific constructor is for when retrieving the first list of business objects and the primary object is known to exist
        /// </summary>
        /// <summary>Query projection through the mapping constructor below.</summary>
        public static System.Linq.Expressions.Expression<Func<DBModel.Tasks_Occurrence, Occurrence>> Projection => a => new Occurrence(a);

        internal Occurrence(DBModel.Tasks_Occurrence occurrence)
        {
            //This gives the business layer secondary access to fields and property setters without allowing others layers to use non-public methods
            ID = occurrence.ID;
            TaskID = occurrence.TaskID;
            // The database returns unspecified kind, so dates are marked UTC without shifting the
            // clock value.
            Date = DateTime.SpecifyKind(occurrence.Date, DateTimeKind.Utc);
            Days = occurrence.Days;
            if (occurrence.Repeat.HasValue)
            {
                // The stored int is cast without range checking, so an unknown value becomes an
                // undefined RepeatType.
                Repeat = (RepeatType)occurrence.Repeat.Value;
            }
            else
            {
                Repeat = RepeatType.None;
            }
            EndDate = occurrence.EndDate == null ? null : DateTime.SpecifyKind(occurrence.EndDate.Value, DateTimeKind.Utc);
            EndNumber = occurrence.EndNumber;
            TimeZone = occurrence.TimeZone;
            CreatedBy = occurrence.CreatedBy;
            CreatedOn = DateTime.SpecifyKind(occurrence.CreatedOn, DateTimeKind.Utc);
            EditedOn = DateTime.SpecifyKind(occurrence.EditedOn, DateTimeKind.Utc);
            EditedBy = occurrence.EditedBy;
            RecycledBy = occurrence.RecycledBy;
            RecycledOn = occurrence.RecycledOn == null ? null : DateTime.SpecifyKind(occurrence.RecycledOn.Value, DateTimeKind.Utc);
        }
        /// Business logic should not have to update IDs on new instances or an incresed change serial number on save or edit
        /// The primary object manages this and is populated back into the secondary object
        internal void RefreshIDs()
        {
            ID = occurrence.ID;
        }

        [DataContract]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum RepeatType
        {
            [EnumMember]
            None,       //0 Do Not Repeat
            [EnumMember]
            Daily,      //Monday to Friday (and maybe Saturday & Sunday)
            [EnumMember]
            Weekly,     //Same days of the week
            [EnumMember]
            Monthly,    //On the current day of the month
            [EnumMember]
            Yearly      //Same month and day
        }
    }
}
