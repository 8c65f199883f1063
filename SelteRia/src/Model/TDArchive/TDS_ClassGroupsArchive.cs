/*
 * Pairs a serializable class-group model with its Archive_ClassGroup entity. The internal
 * constructor copies the entity's scheduling fields (periods, doubles, quadruples, colour, load,
 * order) into the model and keeps the entity. ClassGroupData writes those fields back to the same
 * entity, and RefreshIds copies its ID. The audit and Key properties take part in neither
 * direction.
 */
using System;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_ClassGroupsArchive
    {
        private Archive_ClassGroup classGroup = null;

        /// <summary>
        /// Creates the entity on first read, then rewrites every mapped field from the model on
        /// each read. ID and the audit fields are not copied, so the entity keeps its own key and
        /// audit values.
        /// </summary>
        internal Archive_ClassGroup ClassGroupData
        {
            get
            {
                if (this.classGroup == null) { this.classGroup = new Archive_ClassGroup(); }
                this.classGroup.Archive_TDID = this.TDArchiveID;
                this.classGroup.RollClassID = this.RollClassID;
                this.classGroup.RollClassBlock = this.RollClassBlock;
                this.classGroup.Periods = this.Periods;
                this.classGroup.Doubles = this.Doubles;
                this.classGroup.Quadruples = this.Quadruples;
                this.classGroup.ColourCode = this.ColourCode;
                this.classGroup.Load = this.Load;
                this.classGroup.Order = this.Order;
                return this.classGroup;
            }
        }

        /// <summary>
        /// Has no DataMember, so it is left out of serialization under the DataContract, and it is
        /// never copied to or from the entity.
        /// </summary>
        public Guid Key { get; set; }

        /// <summary>
        /// Json.NET writes this as Id.
        /// </summary>
        [DataMember]
        [Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public int RollClassID { get; set; }
        [DataMember]
        public string RollClassBlock { get; set; }
        [DataMember]
        public int Periods { get; set; }
        [DataMember]
        public int Doubles { get; set; }
        [DataMember]
        public int Quadruples { get; set; }
        [DataMember]
        public int ColourCode { get; set; }
        [DataMember]
        public decimal Load { get; set; }
        [DataMember]
        public int Order { get; set; }

        /// <summary>
        /// Neither the constructor nor ClassGroupData sets these audit fields. They can be set only
        /// from inside the assembly or a subclass, and the recycle pair only from inside the
        /// assembly.
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }
        [DataMember]
        public int CreatedBy { get; protected internal set; }
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }
        [DataMember]
        public int EditedBy { get; protected internal set; }
        [DataMember]
        public int? RecycledBy { get; internal set; }
        [DataMember]
        public DateTime? RecycledOn { get; internal set; }

        public TDS_ClassGroupsArchive() : base() { }
        internal TDS_ClassGroupsArchive(Archive_ClassGroup classGroup)
        {
            this.ID = classGroup.ID;
            this.TDArchiveID = classGroup.Archive_TDID;
            this.RollClassID = classGroup.RollClassID;
            this.RollClassBlock = classGroup.RollClassBlock;
            this.Periods = classGroup.Periods;
            this.Doubles = classGroup.Doubles;
            this.Quadruples = classGroup.Quadruples;
            this.ColourCode = classGroup.ColourCode;
            this.Load = classGroup.Load;
            this.Order = classGroup.Order;
            this.classGroup = classGroup;
        }

        /// <summary>
        /// The entity must already be held, from the internal constructor or a read of
        /// ClassGroupData.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = classGroup.ID;
        }
    }
}
