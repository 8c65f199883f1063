/*
 * Maps one email action attached to a Tasks_Task through TaskID, holding a template ID, a filter
 * string and an optional Custom value, plus the same CreatedBy, EditedBy and RecycledBy user links
 * as the other task tables.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("Tasks_EmailAction")]
[Index("RecycledBy", Name = "IX_Tasks_EmailAction_RecycledBy")]
public class Tasks_EmailAction
{
    [Key]
    public int ID { get; set; }

    public int TaskID { get; set; }

    public int TemplateID { get; set; }

    /// <summary>
    /// Required and capped at 2000 characters, so longer filters cannot be stored.
    /// </summary>
    [Required]
    [StringLength(2000)]
    public string Filter { get; set; } = null!;

    public int? Custom { get; set; }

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
    [InverseProperty("Tasks_EmailActionCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [ForeignKey("EditedBy")]
    [InverseProperty("Tasks_EmailActionEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    /// <summary>
    /// RecycledBy is nullable, so this navigation is null when no user is recorded there.
    /// </summary>
    [ForeignKey("RecycledBy")]
    [InverseProperty("Tasks_EmailActionRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("TaskID")]
    [InverseProperty("Tasks_EmailActions")]
    public virtual Tasks_Task Task { get; set; } = null!;
}
