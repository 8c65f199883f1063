/*
 * Maps a directed parent-to-child edge between two ST_Constraint rows of one ST_File, which gives
 * constraints a self-referencing many-to-many structure. The InverseProperty names pair each
 * foreign key with its collection on ST_Constraint: ST_ParentConstraintID feeds
 * ST_ConstraintConstraintST_ParentConstraints, and ST_ChildConstraintID feeds
 * ST_ConstraintConstraintST_ChildConstraints.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("ST_ConstraintConstraint")]
[Index("ST_FileID", Name = "IX_ST_ConstraintConstraint_File")]
[Index("ST_FileID", "ST_ParentConstraintID", "ST_ChildConstraintID", Name = "IX_ST_ConstraintConstraint_FileParentChild")]
public class ST_ConstraintConstraint
{
    [Key]
    public int ID { get; set; }

    public int ST_FileID { get; set; }

    /// <summary>
    /// The index on file, parent and child is not unique, so the same edge can be stored twice, and
    /// nothing here blocks a row whose parent and child IDs are equal.
    /// </summary>
    public int ST_ParentConstraintID { get; set; }

    public int ST_ChildConstraintID { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    /// <summary>
    /// Only the recycle stamp is nullable; creation and edit stamps are required on every edge.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("ST_ConstraintConstraintCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("ST_ConstraintConstraintEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("ST_ConstraintConstraintRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("ST_ChildConstraintID")]
    [InverseProperty("ST_ConstraintConstraintST_ChildConstraints")]
    public virtual ST_Constraint ST_ChildConstraint { get; set; }

    [ForeignKey("ST_FileID")]
    [InverseProperty("ST_ConstraintConstraints")]
    public virtual ST_File ST_File { get; set; }

    [ForeignKey("ST_ParentConstraintID")]
    [InverseProperty("ST_ConstraintConstraintST_ParentConstraints")]
    public virtual ST_Constraint ST_ParentConstraint { get; set; }
}
