/*
 * Holds a reminder message for a calendar, optionally tied to an activity day, together with the
 * stored record it maps to. The mapping constructor copies a stored record in and keeps a
 * reference to it. ReminderMessageData writes the current property values back onto that same
 * record, creating one if none is held. RefreshIDs reads the assigned ID back from it. RefreshIDs
 * therefore needs a record to be held, either from the mapping constructor or from an earlier read
 * of ReminderMessageData.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class ReminderMessage
    {
        // Not serialised. Used to store the full object to avoid having to re-fetch the DO from the Repo.
        private SelteRia.DBData.Primary.Model.DO_ReminderMessage? reminderMessage;

        /// <summary>
        /// Every read overwrites all fields of the kept record with this object's values, so edits
        /// made to the record directly are lost on the next read. On an object built without a
        /// record, the first read creates one, which also makes HasData true.
        /// </summary>
        internal SelteRia.DBData.Primary.Model.DO_ReminderMessage ReminderMessageData
        {
            get
            {
                if(reminderMessage == null) reminderMessage = new SelteRia.DBData.Primary.Model.DO_ReminderMessage();

                reminderMessage.Id = ID;
                reminderMessage.SchoolID = SchoolID;
                reminderMessage.CalendarID = CalendarID;
                reminderMessage.CalendarActivityDayID = CalendarActivityDayID;
                reminderMessage.Content = Content;
                reminderMessage.Date = Date;
                reminderMessage.Order = Order;
                reminderMessage.CreatedOn = CreatedOn;
                reminderMessage.CreatedBy = CreatedBy;
                reminderMessage.EditedOn = EditedOn;
                reminderMessage.EditedBy = EditedBy;
                reminderMessage.RecycledOn = RecycledOn;
                reminderMessage.RecycledBy = RecycledBy;

                return reminderMessage;
            }
        }

        /// <summary>
        /// True once a record is held, either from the mapping constructor or from a first read of
        /// ReminderMessageData. It does not tell whether that record was ever saved.
        /// </summary>
        public bool HasData { get { return reminderMessage != null; } }

        [DataMember, JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int SchoolID { get; set; }
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public int? CalendarActivityDayID { get; set; }
        [DataMember]
        public string Content { get; set; } = null!;
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public int Order { get; set; }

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

        public ReminderMessage()
        {
        }

        /// <summary>
        /// The record must not be null, since every field is read from it and it is kept
        /// afterwards.
        /// </summary>
        public ReminderMessage(SelteRia.DBData.Primary.Model.DO_ReminderMessage reminderMessage) : this()
        {
            ID = reminderMessage.Id;
            SchoolID = reminderMessage.SchoolID;
            CalendarID = reminderMessage.CalendarID;
            CalendarActivityDayID = reminderMessage.CalendarActivityDayID;
            Content = reminderMessage.Content;
            // Date keeps only the day part, so a stored value at 14:45 becomes midnight of the
            // same day.
            Date = reminderMessage.Date.Date;
            Order = reminderMessage.Order;
            // The audit stamps are relabelled as UTC without shifting their clock values.
            CreatedOn = DateTime.SpecifyKind(reminderMessage.CreatedOn, DateTimeKind.Utc);
            CreatedBy = reminderMessage.CreatedBy;
            EditedOn = DateTime.SpecifyKind(reminderMessage.EditedOn, DateTimeKind.Utc);
            EditedBy = reminderMessage.EditedBy;
            RecycledOn = reminderMessage.RecycledOn == null ? null : DateTime.SpecifyKind(reminderMessage.RecycledOn!.Value, DateTimeKind.Utc);
            RecycledBy = reminderMessage.RecycledBy;

            // Keeping the record lets ReminderMessageData update it in place and lets RefreshIDs
            // read the ID assigned to it.
            this.reminderMessage = reminderMessage;
        }

        /// <summary>
        /// The Repo will assign an ID to the DO on saves.
        /// This method will refresh the ID of this Transport Object when this DO has been saved to the Database/Repo.
        /// </summary>
        internal void RefreshIDs()
        {
            // Throws NullReferenceException if no record is held, that is, the object came from
            // the parameterless constructor and ReminderMessageData was never read.
            ID = reminderMessage!.Id;
        }
    }
}
