/*
 * Moves a yard duty session between a stored row and a serializable model. The internal
 * constructor copies the row's fields, including TT_PeriodID into PeriodID, and caches the row.
 * Reading Data writes the same fields back onto that cached row, or onto a new one created on the
 * first read, and RefreshIds copies the row's ID back afterwards.
 */
using System;
using System.Runtime.Serialization;

namespace SelteRia.Model.Timetabling
{
    [DataContract]
    public class TT_YardDutySession
    {
        #region Private Fields

        private DBData.Primary.Model.TT_YardDutySession data;

        #endregion Private Fields

        #region Internal Properties

        /// <summary>
        /// Each read overwrites the copied row fields with the model's current values and returns
        /// the same cached instance.
        /// </summary>
        internal DBData.Primary.Model.TT_YardDutySession Data
        {
            get
            {
                if (data == null) data = new DBData.Primary.Model.TT_YardDutySession();
                data.TT_FileID = FileID;

                data.Code = Code;
                data.Name = Name;
                data.Index = Index;
                data.StartTime = StartTime;
                data.EndTime = EndTime;
                data.TT_PeriodID = PeriodID;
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
        public long PeriodID { get; set; }

        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public TimeSpan? StartTime { get; set; }

        [DataMember]
        public TimeSpan? EndTime { get; set; }

        /// <summary>
        /// LastIndex, DayIDs, PeriodName and PeriodType exist only on the model: neither the
        /// constructor nor Data touches them, so they keep whatever is assigned elsewhere.
        /// </summary>
        [DataMember]
        public int LastIndex { get; protected internal set; }

        [DataMember]
        public long[] DayIDs { get; set; }

        [DataMember]
        public string PeriodName { get; set; }

        [DataMember]
        public int PeriodType { get; set; }

        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }

        [DataMember]
        public int? RecycledBy { get; protected internal set; }


        #endregion DataMembers

        #region Constructors

        public TT_YardDutySession() { }

        /// <summary>
        /// Internal, so code outside this assembly can only use the parameterless constructor and
        /// gets no cached row until Data is read.
        /// </summary>
        internal TT_YardDutySession(DBData.Primary.Model.TT_YardDutySession data)
        {
            ID = data.ID;
            FileID = data.TT_FileID;
            Code = data.Code;
            Name = data.Name;
            PeriodID = data.TT_PeriodID;
            Index = data.Index;
            // Start and end times are copied unchanged, while RecycledOn below is relabeled as UTC
            // without shifting its value.
            StartTime = data.StartTime;
            EndTime = data.EndTime;
            RecycledOn = data.RecycledOn == null ? null : DateTime.SpecifyKind((DateTime)data.RecycledOn,
                                                                                              DateTimeKind.Utc);
            RecycledBy = data.RecycledBy;
            // Set the cache.
            this.data = data;
        }


        #endregion Constructors

        #region Methods

        /// <summary>
        /// Relies on the cached row; with none, it throws.
        /// </summary>
        internal void RefreshIds()
        {
            ID = data.ID;
        }

        #endregion Methods
    }
}
