/*
 * Maps a schedule entry for a Tasks_Task: a Date, optional Days and Repeat values, an optional end
 * by EndDate or EndNumber, and a required TimeZone name. It carries the same CreatedBy, EditedBy
 * and optional RecycledBy user links as the other task tables.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("Tasks_Occurrence")]
[Index("RecycledBy", Name = "IX_Tasks_Occurrence_RecycledBy")]
public class Tasks_Occurrence
{
    [Key]
    public int ID { get; set; }

    public int TaskID { get; set; }

    /// <summary>
    /// Stored as datetime with no offset, so TimeZone below is the only zone information kept with
    /// it.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime Date { get; set; }

    /// <summary>
    /// Days, Repeat, EndDate and EndNumber are all nullable, so an entry can set any mix of them;
    /// this class does not check which combination is used.
    /// </summary>
    public int? Days { get; set; }

    public int? Repeat { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? EndDate { get; set; }

    public int? EndNumber { get; set; }

    [Required]
    [StringLength(50)]
    public string TimeZone { get; set; } = null!;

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
    [InverseProperty("Tasks_OccurrenceCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [ForeignKey("EditedBy")]
    [InverseProperty("Tasks_OccurrenceEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    [ForeignKey("RecycledBy")]
    [InverseProperty("Tasks_OccurrenceRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("TaskID")]
    [InverseProperty("Tasks_Occurrences")]
    public virtual Tasks_Task Task { get; set; } = null!;
}
