/*
 * Defines a yard duty session in a timetable file tied to one TT_Period, with a code, a name, a
 * position Index, optional start and end times and a Load value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("TT_YardDutySession")]
public class TT_YardDutySession
{
    [Key]
    public long ID { get; set; }

    public int TT_FileID { get; set; }

    public Guid? Key { get; set; }

    [Required]
    [StringLength(50)]
    public string Code { get; set; } = null!;

    [Required]
    [StringLength(200)]
    public string Name { get; set; } = null!;

    public long TT_PeriodID { get; set; }

    public int Index { get; set; }

    /// <summary>
    /// StartTime and EndTime are nullable and independent, so either may be missing, and nothing
    /// here checks that the end comes after the start.
    /// </summary>
    public TimeSpan? StartTime { get; set; }

    public TimeSpan? EndTime { get; set; }

    /// <summary>
    /// Load keeps two decimal places, so values like 0.5 or 1.25 are stored exactly.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal Load { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("TT_YardDutySessions")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("TT_FileID")]
    [InverseProperty("TT_YardDutySessions")]
    public virtual TT_File TT_File { get; set; } = null!;

    [ForeignKey("TT_PeriodID")]
    [InverseProperty("TT_YardDutySessions")]
    public virtual TT_Period TT_Period { get; set; } = null!;
}
