/*
 * Stores teacher fields and person fields side by side in one row keyed by a long ID, with the
 * Teacher_ and Person_ prefixes keeping the two sources' columns apart. Rows are tied to system
 * log entries through SystemLog_TeacherLink join rows, reached from the SystemLog_TeacherLinks
 * collection, so one row can be linked to several log entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

public class SystemLog_Teacher
{
    /// <summary>
    /// Starts the link collection as an empty HashSet so links can be added to a new instance
    /// without a null check; EF Core fills it when links are loaded or tracked.
    /// </summary>
    public SystemLog_Teacher()
    {
        SystemLog_TeacherLinks = new HashSet<SystemLog_TeacherLink>();
    }

    [Key]
    public long ID { get; set; }

    public int Teacher_TeacherID { get; set; }

    public int Teacher_PersonID { get; set; }

    [Required]
    [StringLength(20)]
    public string Teacher_Code { get; set; } = null!;

    /// <summary>
    /// decimal(18, 2) keeps two digits after the point and up to sixteen before it, so a load of
    /// 12.5 is stored as 12.50; the other load columns below use the same type.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal Teacher_ProposedLoad { get; set; }

    public int Teacher_ProposedAllotment { get; set; }

    public int Teacher_DaysUnavailable { get; set; }

    public int Teacher_PeriodsUnavailable { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal Teacher_MaxYDLoad { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal Teacher_ActualLoad { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal Teacher_FinalLoad { get; set; }

    public bool Teacher_PeriodsOff { get; set; }

    public int Teacher_Number { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Teacher_CreatedOn { get; set; }

    public int Teacher_CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Teacher_EditedOn { get; set; }

    public int Teacher_EditedBy { get; set; }

    /// <summary>
    /// RecycledOn and RecycledBy are the only nullable Teacher_ columns, so a row can be saved with
    /// both left null.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? Teacher_RecycledOn { get; set; }

    public int? Teacher_RecycledBy { get; set; }

    public int Person_ID { get; set; }

    [Required]
    [StringLength(15)]
    public string Person_Title { get; set; } = null!;

    [Required]
    [StringLength(255)]
    public string Person_FirstName { get; set; } = null!;

    [StringLength(255)]
    public string? Person_MiddleName { get; set; }

    [Required]
    [StringLength(255)]
    public string Person_LastName { get; set; } = null!;

    [StringLength(255)]
    public string? Person_OtherNames { get; set; }

    /// <summary>
    /// At most one character, and null is allowed.
    /// </summary>
    [StringLength(1)]
    public string? Person_Gender { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Person_CreatedOn { get; set; }

    public int Person_CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Person_EditedOn { get; set; }

    public int Person_EditedBy { get; set; }

    public bool Person_Status { get; set; }

    [InverseProperty("TeacherLog")]
    public virtual ICollection<SystemLog_TeacherLink> SystemLog_TeacherLinks { get; set; }
}
