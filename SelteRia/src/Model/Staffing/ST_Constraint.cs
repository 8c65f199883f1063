/*
 * Two-way wrapper between an ST_Constraint table row and a serializable constraint model, together
 * with its class links, child constraint links and splits. Construction copies the row's scalar
 * columns, casts the stored int Type to ConstriantType, labels the timestamps as UTC and wraps
 * each related row as a ConstraintClass, ConstraintConstraint or ConstraintSplit. Data writes only
 * the scalar properties back into the held row, or into a new one; it does not write the three
 * child lists. RefreshIDs reads the row's ID again and then has each child read its own link ID
 * again.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelteRia.DBData;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Staffing
{
    [DataContract]
    public class ST_Constraint
    {
        /// <summary>
        /// The held row, which is null for a model made with the parameterless constructor until
        /// Data is first read.
        /// </summary>
        private SelteRia.DBData.Primary.Model.ST_Constraint item;

        /// <summary>
        /// Every read overwrites the row's scalar columns with the current property values. Edits
        /// made to Classes, Constraints or Splits are not carried into the row from here.
        /// </summary>
        internal SelteRia.DBData.Primary.Model.ST_Constraint Data
        {
            get
            {
                if (item == null)
                {
                    item = new SelteRia.DBData.Primary.Model.ST_Constraint();
                }
                item.ID = ID;
                item.ST_FileID = FileID;
                item.ST_TeacherID = TeacherID;
                item.SubjectClassID = SubjectClassID;
                // Stores the enum's numeric value, so CannotSubject is written as 3.
                item.Type = (int)Type;
                item.Name = Name;
                item.Minimum = Minimum;
                item.Maximum = Maximum;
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
        public int? TeacherID { get; set; }

        [DataMember]
        public int? SubjectClassID { get; set; }

        /// <summary>
        /// Starts as an empty list from the parameterless constructor, which every other
        /// constructor chains to, so the row constructor can append to it without a null check.
        /// </summary>
        [DataMember]
        public List<ConstraintClass> Classes { get; protected internal set; }

        [DataMember]
        public List<ConstraintConstraint> Constraints { get; protected internal set; }

        [DataMember]
        public List<ConstraintSplit> Splits { get; protected internal set; }


        [DataMember]
        public ConstriantType Type { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public decimal Minimum { get; set; }

        [DataMember]
        public decimal Maximum { get; set; }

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

        /// <summary>
        /// Only creates the three empty child lists; the scalar properties keep their defaults and
        /// no row is held.
        /// </summary>
        public ST_Constraint()
        {
            Classes = new List<ConstraintClass>();
            Constraints = new List<ConstraintConstraint>();
            Splits = new List<ConstraintSplit>();
        }

        // Second 'ST_Constraint' is referring to table model
        public ST_Constraint(SelteRia.DBData.Primary.Model.ST_Constraint item) 
            : this(item, item.ST_ConstraintClasses, item.ST_ConstraintConstraintST_ChildConstraints, item.ST_ConstraintSplits)
        {
        }

        /// <summary>
        /// Takes the related rows as separate arguments; the single-argument constructor passes the
        /// row's own navigation collections. All three sequences are enumerated, so none of them
        /// may be null, but an empty sequence simply leaves its list empty.
        /// </summary>
        public ST_Constraint(SelteRia.DBData.Primary.Model.ST_Constraint item,
            IEnumerable<SelteRia.DBData.Primary.Model.ST_ConstraintClass> classes,
            IEnumerable<SelteRia.DBData.Primary.Model.ST_ConstraintConstraint> constraints,
            IEnumerable<SelteRia.DBData.Primary.Model.ST_ConstraintSplit> splits)
            : this()
        {
            this.ID = item.ID;
            this.FileID = item.ST_FileID;
            this.TeacherID = item.ST_TeacherID;
            this.SubjectClassID = item.SubjectClassID;
            // The cast does no range check, so a stored number outside 1 to 8 still becomes an
            // unnamed ConstriantType value.
            this.Type = (ConstriantType)item.Type;
            this.Name = item.Name;
            this.Minimum = item.Minimum;
            this.Maximum = item.Maximum;
            this.CreatedOn = DateTime.SpecifyKind(item.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = item.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(item.EditedOn, DateTimeKind.Utc);
            this.EditedBy = item.EditedBy;
            this.RecycledOn = item.RecycledOn == null ? null : DateTime.SpecifyKind(item.RecycledOn.Value, DateTimeKind.Utc);
            this.RecycledBy = item.RecycledBy;
            // Each child wrapper keeps its own source row, which lets RefreshIDs update the
            // children's link IDs later.
            foreach (var con in classes)
            {
                Classes.Add(new ConstraintClass(con));
            }
            foreach (var con in constraints)
            {
                Constraints.Add(new ConstraintConstraint(con));
            }
            foreach (var con in splits)
            {
                Splits.Add(new ConstraintSplit(con));
            }
            this.item = item;
        }

        /// <summary>
        /// Needs a held row for the first step. Children only change if they were themselves built
        /// from rows, so links that were added without a row keep LinkID 0.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = item.ID;
            foreach (var child in Classes)
            {
                child.RefreshIDs();
            }
            foreach (var child in Constraints)
            {
                child.RefreshIDs();
            }
            foreach (var child in Splits)
            {
                child.RefreshIDs();
            }
        }

        /// <summary>
        /// Newtonsoft JSON writes this enum by name through StringEnumConverter, so a value of 5
        /// appears as "ClassGroupComposite".
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ConstriantType : int
        {
            MustSubject = 1,
            MustClass = 2,
            CannotSubject = 3,
            ClassGroupConcurrent = 4,
            ClassGroupComposite = 5,
            CannotClass = 6,
            ClassGroupSplit = 7,
            ClassGroupSameTeacher = 8
        }
    }
}
