/*
 * Maps an ST_Faculty row, which places a faculty inside a staffing file with an order and an
 * optional parent, to a serializable model. The row constructor passes item.Faculty to the base
 * and copies the placement columns, labelling the timestamps as UTC. Data writes those columns
 * back into the held row, or into a new one.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace SelteRia.Model.Staffing
{
    /// <summary>
    /// Faculty placed within a staffing file. The shared faculty fields come from NORLAVEX_Faculty, and
    /// Data attaches that base record as Faculty.
    /// </summary>
    [DataContract]
    public class ST_Faculty : NORLAVEX_Faculty
    {
        /// <summary>
        /// The held placement row, which is null for the parameterless constructor until Data is
        /// first read.
        /// </summary>
        private SelteRia.DBData.Primary.Model.ST_Faculty item;

        internal SelteRia.DBData.Primary.Model.ST_Faculty Data
        {
            get
            {
                if (item == null)
                {
                    item = new SelteRia.DBData.Primary.Model.ST_Faculty();
                }
                item.ID = ID;
                item.Order = Order;
                item.ST_FileID = FileID;
                item.ST_FacultyID = ParentID;
                item.CreatedOn = CreatedOn;
                item.CreatedBy = CreatedBy;
                item.EditedOn = EditedOn;
                item.EditedBy = EditedBy;
                item.RecycledOn = RecycledOn;
                item.RecycledBy = RecycledBy;
                item.Faculty = FacultyData;
                return item;
            }
        }

        public bool HasData { get { return this.item != null; } }

        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public int Order { get; set; }

        /// <summary>
        /// Copied from item.Faculty.ID but never written back by Data; the link to the faculty goes
        /// through the Faculty navigation instead.
        /// </summary>
        [DataMember]
        public int FacultyID { get; set; }

        [DataMember]
        public int? ParentID { get; set; }

        [DataMember]
        public int FileID { get; set; }

        /// <summary>
        /// These overrides hold the placement row's own audit values, which are assigned after the
        /// base constructor has run.
        /// </summary>
        [DataMember]
        public override DateTime CreatedOn { get; set; }

        [DataMember]
        public override int CreatedBy { get; set; }

        [DataMember]
        public override DateTime EditedOn { get; set; }

        [DataMember]
        public override int EditedBy { get; set; }

        [DataMember]
        public override DateTime? RecycledOn { get; internal set; }

        [DataMember]
        public override int? RecycledBy { get; internal set; }

        public ST_Faculty() : base() 
        {
        }

        /// <summary>
        /// item.Faculty must be loaded, because it is passed to the base constructor and read again
        /// for FacultyID.
        /// </summary>
        public ST_Faculty(SelteRia.DBData.Primary.Model.ST_Faculty item) : base(item.Faculty)
        {
            ID = item.ID;
            Order = item.Order;
            FacultyID = item.Faculty.ID;
            FileID = item.ST_FileID;
            ParentID = item.ST_FacultyID;
            CreatedOn = DateTime.SpecifyKind(item.CreatedOn, DateTimeKind.Utc);
            CreatedBy = item.CreatedBy;
            EditedOn = DateTime.SpecifyKind(item.EditedOn, DateTimeKind.Utc);
            EditedBy = item.EditedBy;
            RecycledOn = item.RecycledOn == null ? null : DateTime.SpecifyKind(item.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = item.RecycledBy;
            this.item = item;
        }

        /// <summary>
        /// Refreshes the base IDs first and then this row's ID and the faculty's ID, so it needs
        /// both a held row and its Faculty.
        /// </summary>
        internal void RefreshIDs()
        {
            base.RefreshIds();
            ID = item.ID;
            FacultyID = item.Faculty.ID;
        }
    }
}
