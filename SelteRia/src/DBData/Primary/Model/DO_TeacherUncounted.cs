/*
 * Entity Framework Core entity for DO_TeacherUncounted, with one row per teacher per calendar day.
 * Each row holds an uncounted amount and an optional cycle limit, and links to audit users through
 * navigations.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("DO_TeacherUncounted")]
[Index("CalendarID", "Date", "TeacherID", Name = "IX_DO_TeacherUncounted_CalendarIDDateTeacherID", IsUnique = true)]
public class DO_TeacherUncounted
{
    [Key]
    public int Id { get; set; }

    public int CalendarID { get; set; }

    /// <summary>
    /// The date column type stores the day without a time, so two values on the same day are equal
    /// for the unique index.
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime Date { get; set; }

    public int TeacherID { get; set; }

    [Column(TypeName = "decimal(18, 5)")]
    public decimal Uncounted { get; set; }

    [Column(TypeName = "decimal(18, 5)")]
    public decimal? CycleLimit { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [ForeignKey("CalendarID")]
    [InverseProperty("DO_TeacherUncounteds")]
    public virtual DO_Calendar Calendar { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_TeacherUncountedCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_TeacherUncountedEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }
}
