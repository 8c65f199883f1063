/*
 * Entity Framework Core entity for the WP_Subject table, one row per subject within a WP_File. The
 * unique index on WP_FileID and SubjectID rejects a second row for the same subject in the same
 * file. It holds cap settings, unit value and subgrid count, audit columns, and navigations to
 * User, Subject, WP_File and six child collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("WP_Subject")]
    [Index("WP_FileID",Name="IX_WP_Subject_File")]
    [Index("WP_FileID","SubjectID",Name="IX_WP_Subject_FileSubject",IsUnique = true)]
    public partial class WP_Subject
    {
        /// <summary>
        /// All six child collections start as empty HashSets so they can be added to without null
        /// checks.
        /// </summary>
        public WP_Subject()
        {
            WP_Classes = new HashSet<WP_Class>();
            WP_ConstraintSubjects = new HashSet<WP_ConstraintSubject>();
            WP_GroupSubjects = new HashSet<WP_GroupSubject>();
            WP_Preferences = new HashSet<WP_Preference>();
            WP_RuleChildren = new HashSet<WP_RuleChild>();
            WP_RuleParents = new HashSet<WP_RuleParent>();
        }

        /// <summary>
        /// A long surrogate key, independent of the SubjectID foreign key.
        /// </summary>
        [Key]
        public long ID { get; set; }
        /// <summary>
        /// Together with SubjectID this forms the unique pair described by the class-level index.
        /// </summary>
        public int WP_FileID { get; set; }

        /// <summary>
        /// Links back to the parent subject
        /// </summary>
        public int SubjectID { get; set; }
        /// <summary>
        /// Cap setting.
        /// </summary>
        public int CapType { get; set; }
        /// <summary>
        /// GroupCap, AppendCap and CapCount accompany CapType and default to false and 0.
        /// </summary>
        public bool GroupCap { get; set; }
        public bool AppendCap { get; set; }
        public int CapCount { get; set; }
        /// <summary>
        /// Non-nullable, unlike the nullable Status on WP_Student, so it always holds true or
        /// false.
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// The amount that this subject is worth in the "Unit Count". 0 is used
        /// for subjects that do not count towards the UC calculation.
        /// </summary>
        public int? UnitValue { get; set; }

        /// <summary>
        /// No length attribute, so by convention it maps to an unbounded string column.
        /// </summary>
        public string SubjectValue { get; set; }

        /// <summary>
        /// Nullable, so an unset subgrid count stays null rather than 0.
        /// </summary>
        public int? NoOfSubgrids { get; set; }
        /// <summary>
        /// Audit columns use the SQL Server datetime type. RecycledOn and RecycledBy are nullable.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// User links to this entity three times, so each navigation names its own inverse
        /// collection on User.
        /// </summary>
        [ForeignKey("CreatedBy")]
        [InverseProperty("WP_SubjectCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("WP_SubjectEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("WP_SubjectRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        /// <summary>
        /// Links through SubjectID to the Subject entity's WP_Subjects collection.
        /// </summary>
        [ForeignKey("SubjectID")]
        [InverseProperty("WP_Subjects")]
        public virtual Subject Subject { get; set; }
        [ForeignKey("WP_FileID")]
        [InverseProperty("WP_Subjects")]
        public virtual WP_File WP_File { get; set; }
        /// <summary>
        /// Each collection is the inverse of a WP_Subject navigation on the child entity.
        /// </summary>
        [InverseProperty("WP_Subject")]
        public virtual ICollection<WP_Class> WP_Classes { get; set; }
        [InverseProperty("WP_Subject")]
        public virtual ICollection<WP_ConstraintSubject> WP_ConstraintSubjects { get; set; }
        [InverseProperty("WP_Subject")]
        public virtual ICollection<WP_GroupSubject> WP_GroupSubjects { get; set; }
        [InverseProperty("WP_Subject")]
        public virtual ICollection<WP_Preference> WP_Preferences { get; set; }
        [InverseProperty("WP_Subject")]
        public virtual ICollection<WP_RuleChild> WP_RuleChildren { get; set; }
        [InverseProperty("WP_Subject")]
        public virtual ICollection<WP_RuleParent> WP_RuleParents { get; set; }
    }
}
