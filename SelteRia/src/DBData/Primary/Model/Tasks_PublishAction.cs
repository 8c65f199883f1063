/*
 * Maps one publish action attached to a Tasks_Task through TaskID, storing a type code and a file
 * ID, with the same CreatedBy, EditedBy and optional RecycledBy links to User as the other task
 * tables.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("Tasks_PublishAction")]
[Index("RecycledBy", Name = "IX_Tasks_PublishAction_RecycledBy")]
public class Tasks_PublishAction
{
    [Key]
    public int ID { get; set; }

    public int TaskID { get; set; }

    public int Type { get; set; }

    /// <summary>
    /// Plain int with no navigation or foreign key attribute in this class.
    /// </summary>
    public int FileID { get; set; }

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
    /// CreatedBy and EditedBy are non-nullable, so every row must name existing users for both.
    /// </summary>
    [ForeignKey("CreatedBy")]
    [InverseProperty("Tasks_PublishActionCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [ForeignKey("EditedBy")]
    [InverseProperty("Tasks_PublishActionEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    [ForeignKey("RecycledBy")]
    [InverseProperty("Tasks_PublishActionRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("TaskID")]
    [InverseProperty("Tasks_PublishActions")]
    public virtual Tasks_Task Task { get; set; } = null!;
}
