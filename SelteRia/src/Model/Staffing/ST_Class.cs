/*
 * Two-way wrapper between the ST_Class table row and a serializable class model. The row-taking
 * constructors copy the row's columns out, turn missing Generated flags into false, label the
 * timestamps as UTC and keep the row. Data later writes the current property values back into that
 * same row, or into a new one if none is held. RefreshIDs then copies the row's ID back into the
 * model, so it needs a held row, which comes from one of those constructors or from a first read
 * of Data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelteRia.DBData;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Staffing
{
    [DataContract]
    public class ST_Class
    {
        /// <summary>
        /// The row this model maps to, which stays null until a row-taking constructor runs or Data
        /// is first read; HasData reports which of these is the case.
        /// </summary>
        private SelteRia.DBData.Primary.Model.ST_Class item;

        /// <summary>
        /// Each read overwrites every mapped column of the row with the model's current values, so
        /// any edits made to the model are pushed through. DoNotStaff is not written, because it
        /// belongs to the subject and not to the class row.
        /// </summary>
        internal SelteRia.DBData.Primary.Model.ST_Class Data
        {
            get
            {
                if (item == null)
                {
                    item = new SelteRia.DBData.Primary.Model.ST_Class();
                }
                item.ID = ID;
                item.ST_FileID = FileID;
                item.ST_SubjectID = SubjectID;
                item.Subgrid = Subgrid;
                item.InstanceNo = InstanceNo;
                item.Code = Code;
                item.Name = Name;
                item.Generated = Generated;
                item.GeneratedSubgrid = GeneratedSubgrid;
                item.CreatedOn = CreatedOn;
                item.CreatedBy = CreatedBy;
                item.EditedOn = EditedOn;
                item.EditedBy = EditedBy;
                item.RecycledOn = RecycledOn;
                item.RecycledBy = RecycledBy;
                return item;
            }
        }

        public bool HasData { get { return this.item != null; } }

        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public int FileID { get; set; }

        [DataMember]
        public int SubjectID { get; set; }

        [DataMember]
        public int Subgrid { get; set; }

        [DataMember]
        public int InstanceNo { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool Generated { get; set; }

        [DataMember]
        public bool GeneratedSubgrid { get; set; }

        /// <summary>
        /// Taken from the subject rather than the class row, so the one-argument constructor needs
        /// item.ST_Subject to be loaded, while the two-argument constructor takes the subject
        /// explicitly.
        /// </summary>
        [DataMember]
        public bool DoNotStaff { get; set; }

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

        public ST_Class() : base()
        {
        }

        public ST_Class(SelteRia.DBData.Primary.Model.ST_Class item) : this()
        {
            this.ID = item.ID;
            this.FileID = item.ST_FileID;
            this.SubjectID = item.ST_SubjectID;
            this.Subgrid = item.Subgrid;
            this.InstanceNo = item.InstanceNo;
            this.Code = item.Code;
            this.Name = item.Name;
            // A null Generated or GeneratedSubgrid value in the row becomes false here.
            this.Generated = item.Generated.GetValueOrDefault();
            this.GeneratedSubgrid = item.GeneratedSubgrid.GetValueOrDefault();
            this.DoNotStaff = item.ST_Subject.DoNotStaff;
            // SpecifyKind only relabels the value as UTC without shifting it, so a stored 09:00 is
            // still read as 09:00.
            this.CreatedOn = DateTime.SpecifyKind(item.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = item.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(item.EditedOn, DateTimeKind.Utc);
            this.EditedBy = item.EditedBy;
            // A null value stays null; only a present value is relabelled.
            this.RecycledOn = item.RecycledOn == null ? null : DateTime.SpecifyKind(item.RecycledOn.Value, DateTimeKind.Utc);
            this.RecycledBy = item.RecycledBy;
            this.item = item;
        }

        /// <summary>
        /// Makes the same copy as the one-argument constructor, except that DoNotStaff is read from
        /// the given subject, so the row's ST_Subject navigation does not have to be loaded.
        /// </summary>
        public ST_Class(SelteRia.DBData.Primary.Model.ST_Class item, SelteRia.DBData.Primary.Model.ST_Subject subject) : this()
        {
            this.ID = item.ID;
            this.FileID = item.ST_FileID;
            this.SubjectID = item.ST_SubjectID;
            this.Subgrid = item.Subgrid;
            this.InstanceNo = item.InstanceNo;
            this.Code = item.Code;
            this.Name = item.Name;
            this.Generated = item.Generated.GetValueOrDefault();
            this.GeneratedSubgrid = item.GeneratedSubgrid.GetValueOrDefault();
            this.DoNotStaff = subject.DoNotStaff;
            this.CreatedOn = DateTime.SpecifyKind(item.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = item.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(item.EditedOn, DateTimeKind.Utc);
            this.EditedBy = item.EditedBy;
            this.RecycledOn = item.RecycledOn == null ? null : DateTime.SpecifyKind(item.RecycledOn.Value, DateTimeKind.Utc);
            this.RecycledBy = item.RecycledBy;
            this.item = item;
        }

        /// <summary>
        /// Reads item.ID directly, so the row must already be held, either from a row-taking
        /// constructor or from an earlier read of Data.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = item.ID;
        }
    }
}
