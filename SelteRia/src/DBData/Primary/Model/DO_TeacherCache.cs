/*
 * An Entity Framework Core entity mapping one row of the DO_TeacherCache table. Each row is keyed
 * by calendar, date and code, and holds name fields, an order and nullable decimal limits and
 * amounts. Two indexes support lookups by calendar or by date.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("DO_TeacherCache")]
[Index("CalendarID", "IsEmergency", "Date", Name = "IX_DO_TeacherCache_Emerg_Date")]
[Index("Date", Name = "IX_Teacher_Date")]
public class DO_TeacherCache
{
    /// <summary>
    /// Marked [Key] together with Date and Code, so each of the three is part of the row's key.
    /// </summary>
    [Key]
    public int CalendarID { get; set; }

    [Key]
    [Column(TypeName = "datetime")]
    public DateTime Date { get; set; }

    public int? ArchiveID { get; set; }

    public int? OrganiserID { get; set; }

    [Key]
    [StringLength(20)]
    public string Code { get; set; }

    [StringLength(255)]
    public string FirstName { get; set; }

    [StringLength(255)]
    public string MiddleName { get; set; }

    [StringLength(255)]
    public string LastName { get; set; }

    public int? Order { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal? Uncounted { get; set; }

    /// <summary>
    /// Five decimal places, which leaves up to 13 digits before the point.
    /// </summary>
    [Column(TypeName = "decimal(18, 5)")]
    public decimal? CycleLimit { get; set; }

    [Column(TypeName = "decimal(18, 5)")]
    public decimal? OverallLimit { get; set; }

    public int? Priority { get; set; }

    public bool? Eligible { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal? Adjustment { get; set; }

    public bool? IsEmergency { get; set; }
}
