/*
 * Maps the DO_StudentAttendanceChange table. For one calendar, date and timeframe order, a row
 * records a student code, a normal group row id and a new group row id. All three are required
 * strings of at most 255 characters. Besides the audit users the only navigation is Calendar, so
 * student and groups are held as codes, not foreign keys.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("DO_StudentAttendanceChange")]
public class DO_StudentAttendanceChange
{
    [Key]
    public int Id { get; set; }

    public int CalendarID { get; set; }

    /// <summary>
    /// Date column, so only the day is kept and any time part is dropped.
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime Date { get; set; }

    public int TimeframeOrderNo { get; set; }

    [Required]
    [StringLength(255)]
    public string StudentCode { get; set; }

    [Required]
    [StringLength(255)]
    public string NormalGroupRowID { get; set; }

    [Required]
    [StringLength(255)]
    public string NewGroupRowID { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("CalendarID")]
    [InverseProperty("DO_StudentAttendanceChanges")]
    public virtual DO_Calendar Calendar { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_StudentAttendanceChangeCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_StudentAttendanceChangeEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("DO_StudentAttendanceChangeRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }
}
