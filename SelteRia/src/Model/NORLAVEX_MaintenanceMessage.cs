using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
	/// <summary>
	/// The API level model for a maintenance message.
	/// </summary>
    [DataContract]
	public class NORLAVEX_MaintenanceMessage
    {
        #region Private Fields

        /// <summary>
        /// The row this message was loaded from, reused by MaintenanceMessageData so that saving
        /// updates that tracked entity.
        /// </summary>
        private MaintenanceMessage maintenanceMessage;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Generates a DB object out of the API version.
        /// </summary>
        internal MaintenanceMessage MaintenanceMessageData
        {
            get
            {
                if (maintenanceMessage == null)
                {
                    maintenanceMessage = new MaintenanceMessage();
                }

                maintenanceMessage.ID = ID;
                // Drops seconds and sub-seconds and converts to UTC. The new DateTime keeps the
                // source kind; ToUniversalTime treats Unspecified as local time. For example,
                // 10:30:45 local at UTC+2 is stored as 08:30:00.
                maintenanceMessage.StartDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, StartDate.Hour, StartDate.Minute, 0, StartDate.Kind).ToUniversalTime();
                maintenanceMessage.EndDate = new DateTime(EndDate.Year, EndDate.Month, EndDate.Day, EndDate.Hour, EndDate.Minute, 0, EndDate.Kind).ToUniversalTime();
                maintenanceMessage.DownStartDate = new DateTime(DownStartDate.Year, DownStartDate.Month, DownStartDate.Day, DownStartDate.Hour, DownStartDate.Minute, 0, DownStartDate.Kind).ToUniversalTime();
                maintenanceMessage.DownEndDate = new DateTime(DownEndDate.Year, DownEndDate.Month, DownEndDate.Day, DownEndDate.Hour, DownEndDate.Minute, 0, DownEndDate.Kind).ToUniversalTime();
                maintenanceMessage.Message = Message;
                maintenanceMessage.DisableAccess = DisableAccess;
                // Audit fields are copied with no conversion, unlike the four schedule dates
                // above.
                maintenanceMessage.CreatedOn = CreatedOn;
                maintenanceMessage.CreatedBy = CreatedBy;
                maintenanceMessage.EditedOn = EditedOn;
                maintenanceMessage.EditedBy = EditedBy;
                maintenanceMessage.RecycledOn = RecycledOn;
                maintenanceMessage.RecycledBy = RecyledBy;

                return maintenanceMessage;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The unique numeric code for this maintenance message.
        /// </summary>
        [DataMember]
        public int ID { get; set; }

        /// <summary>
        /// The maintenance message start date.
        /// </summary>
        [DataMember]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// The maintenance message end date.
        /// </summary>
        [DataMember]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// The maintenance message down start date.
        /// </summary>
        [DataMember]
        public DateTime DownStartDate { get; set; }

        /// <summary>
        /// The maintenance message down end date.
        /// </summary>
        [DataMember]
        public DateTime DownEndDate { get; set; }

        /// <summary>
        /// The maintenance message.
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// The flag to disable access.
        /// </summary>
        [DataMember]
        public bool DisableAccess { get; set; }

        /// <summary>
        /// Date and time the record was created.
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// The id of the user who created the record.
        /// </summary>
        [DataMember]
        public int CreatedBy { get; set; }

        /// <summary>
        /// The date of the last edit to this record.
        /// </summary>
        [DataMember]
        public DateTime EditedOn { get; set; }

        /// <summary>
        /// The id of the user who made the last edit to this record.
        /// </summary>
        [DataMember]
        public int EditedBy { get; set; }

        /// <summary>
        /// The date the record was deleted
        /// </summary>
        [DataMember]
        public DateTime? RecycledOn { get; set; }

        /// <summary>
        /// The id of the user who deleted the record.
        /// </summary>
        [DataMember]
        public int? RecyledBy { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Empty Constructor
        /// </summary>
        public NORLAVEX_MaintenanceMessage() { }

        /// <summary>
        /// Instantiates this facade.
        /// </summary>
        /// <param name="data">Maintenance message DB object record.</param>
        internal NORLAVEX_MaintenanceMessage(MaintenanceMessage data)
		{
            // A null record leaves every field at its default, and the private row stays null.
            if (data != null)
            {
                ID = data.ID;
                // Only the four schedule dates are marked Utc; the audit times below keep the kind
                // that came from the store.
                StartDate = DateTime.SpecifyKind(data.StartDate, DateTimeKind.Utc);
                EndDate = DateTime.SpecifyKind(data.EndDate, DateTimeKind.Utc);
                DownStartDate = DateTime.SpecifyKind(data.DownStartDate, DateTimeKind.Utc);
                DownEndDate = DateTime.SpecifyKind(data.DownEndDate, DateTimeKind.Utc);
                Message = data.Message;
                DisableAccess = data.DisableAccess;
                CreatedOn = data.CreatedOn;
                CreatedBy = data.CreatedBy;
                EditedOn = data.EditedOn;
                EditedBy = data.EditedBy;
                RecycledOn = data.RecycledOn;
                RecyledBy = data.RecycledBy;
                maintenanceMessage = data;
            }
		}

        #endregion

        /// <summary>
        /// Guarded, so calling this without an attached row leaves ID unchanged.
        /// </summary>
        internal void RefreshIds()
        {
            if (maintenanceMessage != null)
            {
                ID = maintenanceMessage.ID;
            }
        }
    }
}
