/*
 * Maps a constraint in one ST_File with a Type code, an optional teacher, an optional
 * SubjectClassID, a name and a decimal Minimum to Maximum range. It links to classes through
 * ST_ConstraintClass rows, to splits through ST_ConstraintSplit rows, and to other constraints
 * through ST_ConstraintConstraint rows that name a parent and a child.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("ST_Constraint")]
[Index("Type", "SubjectClassID", Name = "IX_Constraint_Type")]
[Index("ST_FileID", Name = "IX_ST_Constraint_File")]
[Index("ST_FileID", "ST_TeacherID", "Type", "SubjectClassID", Name = "IX_ST_Constraint_FileTeacher")]
public class ST_Constraint
{
    [Key]
    public int ID { get; set; }

    public int ST_FileID { get; set; }

    /// <summary>
    /// Nullable, so a constraint need not belong to a teacher; ST_Teacher is then null.
    /// </summary>
    public int? ST_TeacherID { get; set; }

    /// <summary>
    /// SubjectClassID has no navigation property here, so EF Core treats it as a plain integer with
    /// no foreign key; it is indexed together with Type.
    /// </summary>
    public int? SubjectClassID { get; set; }

    public int Type { get; set; }

    [StringLength(200)]
    public string Name { get; set; }

    /// <summary>
    /// decimal(18, 2) keeps two fractional digits, so a Minimum of 1.5 is stored as 1.50 and any
    /// finer digits are not kept.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal Minimum { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal Maximum { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("ST_ConstraintCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("ST_ConstraintEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("ST_ConstraintRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("ST_FileID")]
    [InverseProperty("ST_Constraints")]
    public virtual ST_File ST_File { get; set; }

    [ForeignKey("ST_TeacherID")]
    [InverseProperty("ST_Constraints")]
    public virtual ST_Teacher ST_Teacher { get; set; }

    [InverseProperty("ST_Constraint")]
    public virtual ICollection<ST_ConstraintClass> ST_ConstraintClasses { get; set; } = new HashSet<ST_ConstraintClass>();

    /// <summary>
    /// This collection holds the link rows in which this constraint is the child, so it leads to
    /// its parents; the next one holds rows in which it is the parent, leading to its children.
    /// </summary>
    [InverseProperty("ST_ChildConstraint")]
    public virtual ICollection<ST_ConstraintConstraint> ST_ConstraintConstraintST_ChildConstraints { get; set; } = new HashSet<ST_ConstraintConstraint>();

    [InverseProperty("ST_ParentConstraint")]
    public virtual ICollection<ST_ConstraintConstraint> ST_ConstraintConstraintST_ParentConstraints { get; set; } = new HashSet<ST_ConstraintConstraint>();

    [InverseProperty("ST_Constraint")]
    public virtual ICollection<ST_ConstraintSplit> ST_ConstraintSplits { get; set; } = new HashSet<ST_ConstraintSplit>();
}
