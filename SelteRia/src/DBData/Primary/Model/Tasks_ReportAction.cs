/*
 * Maps one report action attached to a Tasks_Task through TaskID: a report type code, a recipient
 * string, a filter string and an optional Custom value, plus the same CreatedBy, EditedBy and
 * optional RecycledBy links to User as the other task tables.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("Tasks_ReportAction")]
[Index("RecycledBy", Name = "IX_Tasks_ReportAction_RecycledBy")]
public class Tasks_ReportAction
{
    [Key]
    public int ID { get; set; }

    public int TaskID { get; set; }

    public int ReportType { get; set; }

    [Required]
    [StringLength(200)]
    public string Recipient { get; set; } = null!;

    /// <summary>
    /// Same 2000-character required filter column as Tasks_EmailAction.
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
    [InverseProperty("Tasks_ReportActionCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [ForeignKey("EditedBy")]
    [InverseProperty("Tasks_ReportActionEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    [ForeignKey("RecycledBy")]
    [InverseProperty("Tasks_ReportActionRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    /// <summary>
    /// TaskID is non-nullable, so each report action belongs to exactly one task.
    /// </summary>
    [ForeignKey("TaskID")]
    [InverseProperty("Tasks_ReportActions")]
    public virtual Tasks_Task Task { get; set; } = null!;
}
