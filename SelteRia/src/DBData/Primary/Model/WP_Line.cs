#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// Time interval for subjects and tutorials belonging to a Subject within a subject booking WP_File.
/// </summary>
[Table("WP_Line")]
[Index("WP_FileID", Name = "IX_WP_Line_File")]
public class WP_Line
{
    /// <summary>
    /// Unique identity value for each Line.
    /// </summary>
    [Key]
    public long ID { get; set; }

    /// <summary>
    /// Foreign key to the WP_File to which this Line belongs.
    /// </summary>
    public int WP_FileID { get; set; }

    /// <summary>
    /// Line Code
    /// </summary>
    [Required]
    [StringLength(100)]
    public string Code { get; set; }

    /// <summary>
    /// Line Title
    /// </summary>
    [Required]
    [StringLength(200)]
    public string Name { get; set; }

    /// <summary>
    /// Line Number.
    /// </summary>
    public int Number { get; set; }

    /// <summary>
    /// Tutorial Subgrid.
    /// </summary>
    public int Subgrid { get; set; }

    /// <summary>
    /// Intensity or number of times per time cycle.
    /// </summary>
    public int? TagLevel { get; set; }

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
    /// Required audit link, because CreatedBy is non-nullable.
    /// </summary>
    [ForeignKey("CreatedBy")]
    [InverseProperty("WP_LineCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    /// <summary>
    /// Required audit link, because EditedBy is non-nullable.
    /// </summary>
    [ForeignKey("EditedBy")]
    [InverseProperty("WP_LineEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    /// <summary>
    /// Optional link. It is null while the Line is not deleted.
    /// </summary>
    [ForeignKey("RecycledBy")]
    [InverseProperty("WP_LineRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    /// <summary>
    /// Every Line belongs to one file. IX_WP_Line_File covers loading all lines of a file.
    /// </summary>
    [ForeignKey("WP_FileID")]
    [InverseProperty("WP_Lines")]
    public virtual WP_File WP_File { get; set; }

    /// <summary>
    /// Classes scheduled on this line. WP_Class.WP_LineID is non-nullable, so a Line with classes
    /// can't be removed without removing or moving those classes first.
    /// </summary>
    [InverseProperty("WP_Line")]
    public virtual ICollection<WP_Class> WP_Classes { get; set; } = new HashSet<WP_Class>();

    /// <summary>
    /// The class a student line is allocated to, counted per class by the course manager composites.
    /// </summary>
    public long? WP_ClassID { get; set; }

    /// <summary>
    /// The student's gender on the line ("M" or "F"), counted per class by the course manager composites.
    /// </summary>
    public string Gender { get; set; }
}
