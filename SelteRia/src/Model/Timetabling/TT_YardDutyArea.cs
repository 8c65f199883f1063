/*
 * Carries a yard duty area between a stored row and a serializable model. The constructor copies
 * the row in and caches it. The Data getter writes FileID, Code, Name, Order and the recycle
 * fields back onto the cached row, creating a new row when none is cached, and RefreshIds then
 * copies the row's ID back into the model.
 */
using System;
using System.Runtime.Serialization;

namespace SelteRia.Model.Timetabling
{
    [DataContract]
    public class TT_YardDutyArea
    {
        #region Private Fields

        private DBData.Primary.Model.TT_YardDutyArea data;

        #endregion Private Fields

        #region Internal Properties

        /// <summary>
        /// ID is never written to the row here, so the row keeps its own key and the model picks it
        /// up only through RefreshIds.
        /// </summary>
        internal DBData.Primary.Model.TT_YardDutyArea Data
        {
            get
            {
                if (data == null) data = new DBData.Primary.Model.TT_YardDutyArea();
                data.TT_FileID = FileID;

                data.Code = Code;
                data.Name = Name;
                data.Order = Order;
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
        public string Name { get; set; }

        [DataMember]
        public int Order { get; protected internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }

        [DataMember]
        public int? RecycledBy { get; protected internal set; }

        #endregion DataMembers

        #region Constructors

        public TT_YardDutyArea() { }
        public TT_YardDutyArea(DBData.Primary.Model.TT_YardDutyArea data)
        {
            ID = data.ID;
            FileID = data.TT_FileID;

            Code = data.Code;
            Name = data.Name;
            Order = data.Order;
            // RecycledOn is relabeled as UTC without shifting the time; a null stays null.
            RecycledOn = data.RecycledOn == null ? null : DateTime.SpecifyKind((DateTime)data.RecycledOn,
                                                                                              DateTimeKind.Utc);
            RecycledBy = data.RecycledBy;
            // Set the cache.
            this.data = data;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Throws when no row is cached, that is when the parameterless constructor was used and
        /// Data has not been read.
        /// </summary>
        internal void RefreshIds()
        {
            ID = data.ID;
        }

        #endregion Methods
    }
}
