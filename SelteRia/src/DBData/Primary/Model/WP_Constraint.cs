#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// A constraint within a subject booking WP_File.
/// </summary>
[Table("WP_Constraint")]
[Index("WP_FileID", Name = "IX_WP_Constraint_File")]
public class WP_Constraint
{
    /// <summary>
    /// Unique identity value for each Constraint.
    /// </summary>
    [Key]
    public long ID { get; set; }

    /// <summary>
    /// Foreign key to the WP_File to which this Constraint belongs.
    /// </summary>
    public int WP_FileID { get; set; }

    /// <summary>
    /// Constraint type.
    /// </summary>
    public int Type { get; set; }

    /// <summary>
    /// Value for this contraint.
    /// </summary>
    public int Number { get; set; }

    /// <summary>
    /// Limit for this constraint.
    /// </summary>
    public int Limit { get; set; }

    /// <summary>
    /// Record created on
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Record created by
    /// </summary>
    public int CreatedBy { get; set; }

    /// <summary>
    /// Record edited on
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    /// <summary>
    /// Record edited by
    /// </summary>
    public int EditedBy { get; set; }

    /// <summary>
    /// Record deleted on
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    /// <summary>
    /// Record deleted by
    /// </summary>
    public int? RecycledBy { get; set; }

    /// <summary>
    /// Audit link for the creator. The three User links use different inverse names so that each
    /// maps to its own relationship.
    /// </summary>
    [ForeignKey("CreatedBy")]
    [InverseProperty("WP_ConstraintCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    /// <summary>
    /// Required link, because EditedBy is non-nullable.
    /// </summary>
    [ForeignKey("EditedBy")]
    [InverseProperty("WP_ConstraintEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    /// <summary>
    /// Optional link. It is null while the Constraint is not deleted.
    /// </summary>
    [ForeignKey("RecycledBy")]
    [InverseProperty("WP_ConstraintRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    /// <summary>
    /// Every Constraint belongs to exactly one file. IX_WP_Constraint_File covers loading all
    /// constraints of a file.
    /// </summary>
    [ForeignKey("WP_FileID")]
    [InverseProperty("WP_Constraints")]
    public virtual WP_File WP_File { get; set; }

    /// <summary>
    /// The subjects that this Constraint applies to are listed through the WP_ConstraintSubject
    /// link table.
    /// </summary>
    [InverseProperty("WP_Constraint")]
    public virtual ICollection<WP_ConstraintSubject> WP_ConstraintSubjects { get; set; } = new HashSet<WP_ConstraintSubject>();
}
