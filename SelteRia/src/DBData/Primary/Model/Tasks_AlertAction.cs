/*
 * Maps one alert action attached to a Tasks_Task through TaskID, holding a type code, a query ID,
 * a message text and an email address. Like the other task tables it carries CreatedBy, EditedBy
 * and an optional RecycledBy, each a foreign key to User.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("Tasks_AlertAction")]
[Index("RecycledBy", Name = "IX_Tasks_AlertAction_RecycledBy")]
public class Tasks_AlertAction
{
    [Key]
    public int ID { get; set; }

    public int TaskID { get; set; }

    public int Type { get; set; }

    public int QueryID { get; set; }

    [Required]
    public string Message { get; set; } = null!;

    [Required]
    [StringLength(255)]
    public string Email { get; set; } = null!;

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
    /// Three links run to User, so each needs its own InverseProperty name for EF Core to pair the
    /// foreign key with the matching collection on User instead of failing to match them.
    /// </summary>
    [ForeignKey("CreatedBy")]
    [InverseProperty("Tasks_AlertActionCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [ForeignKey("EditedBy")]
    [InverseProperty("Tasks_AlertActionEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    [ForeignKey("RecycledBy")]
    [InverseProperty("Tasks_AlertActionRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("TaskID")]
    [InverseProperty("Tasks_AlertActions")]
    public virtual Tasks_Task Task { get; set; } = null!;
}
