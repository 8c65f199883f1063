/*
 * Moves a year level between a stored row and a serializable model. The internal constructor
 * copies the row, marks CreatedOn, EditedOn and RecycledOn as UTC, and caches the row. Reading
 * Data writes the model's fields, including the created, edited and recycled stamps, back onto
 * that cached row or onto a new one made on the first read. RefreshIds copies the row's ID back
 * into the model.
 */
using System;
using System.Runtime.Serialization;

namespace SelteRia.Model.Timetabling
{
    [DataContract]
    public class TT_YearLevel
    {
        #region Private Fields

        private DBData.Primary.Model.TT_YearLevel data;

        #endregion Private Fields

        #region Internal Properties

        internal DBData.Primary.Model.TT_YearLevel Data
        {
            get
            {
                if (data == null) data = new DBData.Primary.Model.TT_YearLevel();
                // Because FileID and the stamps are written back on each read, any change to these
                // model properties reaches the row without a separate step.
                data.TT_FileID = FileID;

                data.Code = Code;
                data.Order = Order;
                data.Key = Key;
                data.CreatedOn = CreatedOn;
                data.CreatedBy = CreatedBy;
                data.EditedOn = EditedOn;
                data.EditedBy = EditedBy;
                data.RecycledOn = RecycledOn;
                data.RecycledBy = RecycledBy;

                return data;
            }
        }

        #endregion Internal Properties

        #region Public Properties

        public bool HasData
        {
            get { return data != null; }
        }

        #endregion Public Properties

        #region Protected Internal Properties

        [DataMember]
        public long ID { get; protected internal set; }

        [DataMember]
        public int FileID { get; protected internal set; }

        #endregion Protected Internal Properties

        #region DataMembers

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public int Order { get; set; }

        /// <summary>
        /// Key has no DataMember, so it is left out of the data contract and does not travel with
        /// serialized copies, though Data still writes it to the row.
        /// </summary>
        public Guid Key { get; set; }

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

        #endregion DataMembers

        #region Constructors
        public TT_YearLevel() { }

        internal TT_YearLevel(DBData.Primary.Model.TT_YearLevel data)
        {
            ID = data.ID;
            FileID = data.TT_FileID;

            Code = data.Code;
            Order = data.Order;
            Key = data.Key;
            // SpecifyKind only changes the Kind flag: a row value of 14:30 comes out as 14:30
            // marked Utc, not converted from local time.
            CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
            CreatedBy = data.CreatedBy;
            EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
            EditedBy = data.EditedBy;
            RecycledOn = data.RecycledOn == null ? null : DateTime.SpecifyKind((DateTime)data.RecycledOn,
                                                                                              DateTimeKind.Utc);
            RecycledBy = data.RecycledBy;

            // Set the cache.
            this.data = data;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Throws when no row is cached, for instance on an instance from the parameterless
        /// constructor whose Data was never read.
        /// </summary>
        internal void RefreshIds()
        {
            ID = data.ID;
        }

        #endregion Methods
    }
}
