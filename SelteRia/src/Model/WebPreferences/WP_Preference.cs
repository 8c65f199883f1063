/*
 * Pairs one serializable preference object with its database record and copies values both ways.
 * The constructor that takes a record copies that record's fields onto the properties and keeps
 * the record. The Data getter copies the properties back onto that record, or onto a new one if
 * there is none, every time it is read. ID only moves from the record to the object, through the
 * constructor and RefreshIDs. So after a save through Data, RefreshIDs must run for the object to
 * pick up a generated ID.
 */
using System;
using System.Runtime.Serialization;

namespace SelteRia.Model.WebPreferences
{
    [DataContract]
    public class WP_Preference
    {
        #region Underlying Database Record

        /// <summary>
        /// True once a record is attached, either by the record constructor or by the first read of
        /// Data.
        /// </summary>
        public bool HasData => data != null;

        /// <summary>
        /// Kept across calls so repeated reads of Data update and return the same record instead of
        /// a new one each time.
        /// </summary>
        private DBData.Primary.Model.WP_Preference data;

        /// <summary>
        /// Copies every property except ID onto the record, so changes made to the object since the
        /// last read are applied each time this getter runs.
        /// </summary>
        internal DBData.Primary.Model.WP_Preference Data
        {
            get
            {
                if (data == null)
                {
                    data = new DBData.Primary.Model.WP_Preference();
                }
                data.WP_FileID = FileID;
                data.WP_ReceiptID = ReceiptID;
                data.WP_GroupID = GroupID;
                data.WP_GroupSubjectID = GroupSubjectID;
                data.WP_SubjectID = SubjectID;
                data.WP_ClassID = ClassID;
                data.Subgrid = Subgrid;
                data.Response = Response;
                data.YesNo = YesNo;
                data.Reserve = Reserve;
                data.Breach = Breach;
                data.GroupOrder = GroupOrder;
                data.Order = Order;
                data.Score = Score;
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

        #region Properties

        [DataMember]
        public Int64 ID { get; set; }

        [DataMember]
        public Int32 FileID { get; set; }

        [DataMember]
        public Int64? GroupID { get; set; }

        [DataMember]
        public Int64? GroupSubjectID { get; set; }

        [DataMember]
        public Int64? SubjectID { get; set; }

        [DataMember]
        public Int64? ClassID { get; set; }

        [DataMember]
        public Int64 ReceiptID { get; set; }

        [DataMember]
        public Int32? Subgrid { get; set; }

        [DataMember]
        public String Response { get; set; }

        [DataMember]
        public Boolean YesNo { get; set; }

        [DataMember]
        public Boolean Reserve { get; set; }

        [DataMember]
        public String Breach { get; set; }

        [DataMember]
        public Int32? GroupOrder { get; set; }

        [DataMember]
        public Int32? Score { get; set; }

        [DataMember]
        public Int32 Order { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }
        
        [DataMember]
        public Int32 CreatedBy { get; set; }

        [DataMember]
        public DateTime EditedOn { get; set; }

        [DataMember]
        public Int32 EditedBy { get; set; }

        [DataMember]
        public DateTime? RecycledOn { get; set; }

        [DataMember]
        public Int32? RecycledBy { get; set; }

        #endregion
        /// <summary>
        /// Leaves data null and every property at its default until a caller sets them or reads
        /// Data.
        /// </summary>
        public WP_Preference()
        {

        }

        /// <summary>
        /// The record passed in is kept, not cloned, so a later read of Data writes the properties
        /// into that same instance.
        /// </summary>
        public WP_Preference(DBData.Primary.Model.WP_Preference data)
        {
            ID = data.ID;
            FileID = data.WP_FileID;
            ReceiptID = data.WP_ReceiptID;
            GroupID = data.WP_GroupID;
            GroupSubjectID = data.WP_GroupSubjectID;
            SubjectID = data.WP_SubjectID;
            ClassID = data.WP_ClassID;
            Subgrid = data.Subgrid;
            Response = data.Response;
            YesNo = data.YesNo;
            Reserve = data.Reserve;
            Breach = data.Breach;
            GroupOrder = data.GroupOrder;
            Score = data.Score;
            Order = data.Order;
            // SpecifyKind only relabels the value: a stored 10:00 with unspecified kind becomes
            // 10:00 UTC, with no shift in time; the Data getter writes it back unchanged.
            CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
            CreatedBy = data.CreatedBy;
            EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
            EditedBy = data.EditedBy;
            // A null RecycledOn stays null; only a value that is present gets the UTC label.
            RecycledOn = data.RecycledOn != null ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;
            RecycledBy = data.RecycledBy;
            Score = data.Score;
            this.data = data;
        }

        #region Data Methods

        /// <summary>
        /// Refresh all fields that could possibly be changed in the database using value generated by triggers.
        /// </summary>
        public void RefreshIDs()
        {
            // Reads the attached record, so Data or the record constructor must have run first;
            // otherwise data is null and this line throws.
            this.ID = data.ID;
        }

        #endregion
    }
}
