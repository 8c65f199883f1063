/*
 * Wraps one receipt record for serialization, along with its preference and parent-confirmation
 * rows. The record constructor copies the record's fields, wraps each related row in its own model
 * object, derives Key and keeps the record. The Data getter writes the receipt's own scalar fields
 * back onto that record. The child lists, Key and ID are never written back. ID returns only
 * through RefreshIDs, which needs a record to be attached.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Extensions;


namespace SelteRia.Model.WebPreferences
{
    [DataContract]
    public class WP_Receipt
    {
        /// <summary>
        /// True once a record is attached by the record constructor or created by the first read of
        /// Data.
        /// </summary>
        public bool HasData => data != null;

        #region Properties

        /// <summary>
        /// Setters marked protected internal let only this assembly or subclasses change ID, file,
        /// audit and child-list values, while any caller can still read them.
        /// </summary>
        [DataMember]
        public Int64 ID { get; protected internal set; }

        [DataMember]
        public Int32 FileID { get; protected internal set; }

        [DataMember]
        public Int64 StudentID { get; set; }

        [DataMember]
        public Int64? StreamID { get; set; }

        /// <summary>
        /// Stored in the record as its integer value through a cast, so an integer outside the enum
        /// still casts without error and yields an unnamed value.
        /// </summary>
        [DataMember]
        public ReceiptTypes Type { get; set; }

        [DataMember]
        public Boolean? StudentConfirmed { get; set; }

        [DataMember]
        public Boolean AdminConfirmed { get; set; }

        /// <summary>
        /// Set only by the record constructor or a caller, and never copied to the record by Data.
        /// </summary>
        [DataMember]
        public Guid Key { get; set; }

        [DataMember]
        public Boolean IsManagerOverride { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        [DataMember]
        public Int32 CreatedBy { get; protected internal set; }

        [DataMember]
        public DateTime EditedOn { get; protected internal set; }

        [DataMember]
        public Int32 EditedBy { get; protected internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }

        [DataMember]
        public Int32? RecycledBy { get; protected internal set; }

        [DataMember]
        public List<WP_Preference> Preferences { get; protected internal set; }

        [DataMember]
        public List<WP_ParentConfirmation> ParentConfirmations { get; protected internal set; }

        /// <summary>
        /// True if any confirmation is not Approved; with an empty list it is false. Throws if
        /// ParentConfirmations has been set to null.
        /// </summary>
        public Boolean PendingConfirmations => ParentConfirmations.Exists(pc => pc.Approval != WP_ParentConfirmation.ApprovalTypes.Approved);

        #endregion  

        #region Underlying Database Record

        private DBData.Primary.Model.WP_Receipt data;

        /// <summary>
        /// Writes every scalar field except ID and Key onto the record each time it is read;
        /// Preferences and ParentConfirmations do not go through here.
        /// </summary>
        internal DBData.Primary.Model.WP_Receipt Data
        {
            get
            {
                if (data == null)
                {
                    data = new DBData.Primary.Model.WP_Receipt();
                }
                data.WP_FileID = FileID;
                data.WP_StudentID = StudentID;
                data.WP_StreamID = StreamID;
                data.Type = (int)Type;
                data.StudentConfirmed = StudentConfirmed;
                data.AdminConfirmed = AdminConfirmed;
                data.IsManagerOverride = IsManagerOverride;
                data.CreatedOn = CreatedOn;
                data.CreatedBy = CreatedBy;
                data.EditedOn = EditedOn;
                data.EditedBy = EditedBy;
                data.RecycledOn = RecycledOn;
                data.RecycledBy = RecycledBy;
                return data;
            }
        }

        #endregion

        #region Methods

        public WP_Receipt()
        {
            // Both lists start empty, so Add calls and PendingConfirmations work on a receipt
            // built without a record.
            Preferences = new List<WP_Preference>();
            ParentConfirmations = new List<WP_ParentConfirmation>();
        }


        /// <summary>
        /// Runs the parameterless constructor first so the two lists exist before the loops below
        /// add to them.
        /// </summary>
        public WP_Receipt(DBData.Primary.Model.WP_Receipt data, IEnumerable<DBData.Primary.Model.WP_Preference> preferences, IEnumerable<DBData.Primary.Model.WP_ParentConfirmation> confirmations) : this()
        {
            ID = data.ID;
            FileID = data.WP_FileID;
            StudentID = data.WP_StudentID;
            StreamID = data.WP_StreamID;
            Type = (ReceiptTypes)data.Type;
            StudentConfirmed = data.StudentConfirmed;
            AdminConfirmed = data.AdminConfirmed;
            // Concatenates the decimal text of ID, FileID and StudentID with no separator: ID 5,
            // FileID 12, StudentID 300 give "512300", and ToGuid turns that text into the key.
            Key = (ID.ToString() + FileID + StudentID).ToGuid();
            IsManagerOverride = data.IsManagerOverride;
            CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
            CreatedBy = data.CreatedBy;
            EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
            EditedBy = data.EditedBy;
            RecycledOn = data.RecycledOn != null ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;
            RecycledBy = data.RecycledBy;

            // A null sequence is skipped and leaves the list empty; each row that is present is
            // wrapped in a new WP_Preference, which keeps that row.
            if (preferences != null)
            {
                foreach (var preference in preferences)
                {
                    Preferences.Add(new WP_Preference(preference));
                }
            }

            if (confirmations != null)
            {
                foreach (var confirmation in confirmations)
                {
                    ParentConfirmations.Add(new WP_ParentConfirmation(confirmation));
                }
            }

            this.data = data;
        }

        /// <summary>
        /// Chains to the full constructor with the record's own preference and confirmation
        /// collections as the child sources.
        /// </summary>
        public WP_Receipt(DBData.Primary.Model.WP_Receipt data) : this(data, data.WP_Preferences, data.WP_ParentConfirmations)
        {
        }

        #endregion

        #region Data Methods

        /// <summary>
        /// Refresh all fields that could possibly be changed in the database using value generated by triggers.
        /// </summary>
        public void RefreshIDs()
        {
            // Needs data to be set, by the record constructor or a read of Data; otherwise it
            // throws.
            this.ID = data.ID;
        }

        #endregion

        /// <summary>
        /// The converter makes Newtonsoft.Json write and read these values by name instead of as
        /// numbers.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ReceiptTypes
        {
            Preference = 1,
            Completed = 2,
            Restricted = 3
        }
    }
}
