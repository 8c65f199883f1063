/*
 * Maps one execution record of a Tasks_Task, with its date and two status flags, Complete and
 * Error, plus the same CreatedBy, EditedBy and optional RecycledBy user links as the other task
 * tables.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("Tasks_Execution")]
[Index("Complete", "Error", "Date", Name = "IX_Execution_Status")]
[Index("RecycledBy", Name = "IX_Tasks_Execution_RecycledBy")]
public class Tasks_Execution
{
    [Key]
    public int ID { get; set; }

    public int TaskID { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Date { get; set; }

    /// <summary>
    /// The two flags are separate columns, so a row can have both set to true.
    /// </summary>
    public bool Complete { get; set; }

    public bool Error { get; set; }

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
    [InverseProperty("Tasks_ExecutionCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [ForeignKey("EditedBy")]
    [InverseProperty("Tasks_ExecutionEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    [ForeignKey("RecycledBy")]
    [InverseProperty("Tasks_ExecutionRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("TaskID")]
    [InverseProperty("Tasks_Executions")]
    public virtual Tasks_Task Task { get; set; } = null!;
}
