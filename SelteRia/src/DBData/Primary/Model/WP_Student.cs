/*
 * Entity Framework Core entity for the WP_Student table, one row per student within a WP_File. The
 * unique composite index on WP_FileID and StudentID rejects a second row for the same student in
 * the same file. A separate index on WP_FileID alone serves lookups by file. It carries
 * per-student overrides, checkout and audit columns, and navigations to User, Student, WP_File and
 * three child collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("WP_Student")]
    [Index("WP_FileID", Name = "IX_WP_Student_File")]
    [Index("WP_FileID","StudentID", Name = "IX_WP_Student_FileStudent", IsUnique = true)]
    public partial class WP_Student
    {
        /// <summary>
        /// Child collections start as empty HashSets so children can be added before saving without
        /// null checks.
        /// </summary>
        public WP_Student()
        {
            CM_ClassStudents = new HashSet<CM_ClassStudent>();
            WP_Receipts = new HashSet<WP_Receipt>();
            WP_RestrictedClasses = new HashSet<WP_RestrictedClass>();
        }

        /// <summary>
        /// A long surrogate key, independent of the StudentID foreign key.
        /// </summary>
        [Key]
        public long ID { get; set; }
        /// <summary>
        /// Together with StudentID this forms the unique pair described by the class-level index.
        /// </summary>
        public int WP_FileID { get; set; }
        public int StudentID { get; set; }
        /// <summary>
        /// These three strings are optional and limited to 100 characters.
        /// </summary>
        [StringLength(100)]
        public string HomeGroup { get; set; }
        [StringLength(100)]
        public string House { get; set; }
        [StringLength(100)]
        public string RollClass { get; set; }
        /// <summary>
        /// Required with a 40-character limit, so a null or longer value fails validation.
        /// </summary>
        [Required]
        [StringLength(40)]
        public string YearLevel { get; set; }
        /// <summary>
        /// Overrides the calculated UC cutoff for this student.
        /// </summary>
        public int? UnitCutoff { get; set; }
        /// <summary>
        /// Updates the specific students availability so they will appear in the grid rows.
        /// </summary>
        public bool? Status { get; set; }
        /// <summary>
        /// Enables the allocator to break prerequisite requirements both for class and subject rules.
        /// </summary>
        public bool? AllowPrerequisiteBreaches { get; set; }
        /// <summary>
        /// If the student must confirm their classes in the package
        /// </summary>
        [Required]
        public bool? ConfirmationRequired { get; set; }
        /// <summary>
        /// Identifies the event when the package is "locked" for publishing. 
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? CheckedOutOn { get; set; }
        /// <summary>
        /// CheckedOutBy has no navigation property here; it is a bare nullable id.
        /// </summary>
        public int? CheckedOutBy { get; set; }
        /// <summary>
        /// The datetime column type maps to SQL Server datetime, which has coarser precision than
        /// datetime2.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        /// <summary>
        /// Recycled fields are nullable; a null RecycledOn means the row has no recycle time
        /// recorded.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// User links to this entity three times, so each navigation names its own inverse
        /// collection on User to keep the relationships separate.
        /// </summary>
        [ForeignKey("CreatedBy")]
        [InverseProperty("WP_StudentCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("WP_StudentEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        /// <summary>
        /// RecycledBy is nullable, so this navigation is optional and may be null.
        /// </summary>
        [ForeignKey("RecycledBy")]
        [InverseProperty("WP_StudentRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        /// <summary>
        /// Links through StudentID to the Student entity's WP_Students collection.
        /// </summary>
        [ForeignKey("StudentID")]
        [InverseProperty("WP_Students")]
        public virtual Student Student { get; set; }
        /// <summary>
        /// Links through WP_FileID to the WP_File entity's WP_Students collection.
        /// </summary>
        [ForeignKey("WP_FileID")]
        [InverseProperty("WP_Students")]
        public virtual WP_File WP_File { get; set; }
        /// <summary>
        /// Each collection is the inverse of a WP_Student navigation on the child entity.
        /// </summary>
        [InverseProperty("WP_Student")]
        public virtual ICollection<CM_ClassStudent> CM_ClassStudents { get; set; }
        [InverseProperty("WP_Student")]
        public virtual ICollection<WP_Receipt> WP_Receipts { get; set; }
        [InverseProperty("WP_Student")]
        public virtual ICollection<WP_RestrictedClass> WP_RestrictedClasses { get; set; }
    }
}
