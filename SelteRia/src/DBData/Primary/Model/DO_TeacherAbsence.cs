/*
 * Maps a teacher absence for a calendar, date and timeframe order, keyed by teacher code and a
 * required absence reason. It carries decimal Counted and Load amounts and flags for yard duty,
 * all-day and obsolete rows. Optional links tie it to a calendar activity teacher and timeframe.
 * DO_TeacherReplacement and DO_LessonDigestOverlay rows that reference it are listed in two
 * collections. No [Table] attribute is given, so EF Core names the table by convention.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Index("CalendarActivityTeacherID", Name = "DO_TeacherAbsences_CalendarActivityTeacherID")]
[Index("CalendarID", Name = "DO_TeacherAbsences_CalendarID")]
[Index("CalendarID", "Date", "Obsolete", Name = "IX_DO_TeacherAbsences_CalendarID_Date_Obsolete")]
[Index("CalendarID", "TeacherCode", "Obsolete", Name = "IX_DO_TeacherAbsences_CalendarID_TeacherCode_Obsolete")]
[Index("CalendarID", "Date", "TimeframeOrderNo", "CalendarActivityTeacherID", "CalendarActivityTimeframeID", "TeacherCode", Name = "IX_DO_TeacherAbsences_TimeframeOrderNo", IsUnique = true)]
[Index("CalendarActivityTimeframeID", Name = "IX_TeacherAbsence")]
[Index("TeacherAbsenceReasonID", Name = "IX_TeacherAbsence_Reason")]
public class DO_TeacherAbsence
{
    [Key]
    public int Id { get; set; }

    public int CalendarID { get; set; }

    /// <summary>
    /// Date column: only the day is stored.
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime Date { get; set; }

    public int TimeframeOrderNo { get; set; }

    [Required]
    [StringLength(255)]
    public string TeacherCode { get; set; }

    public int TeacherAbsenceReasonID { get; set; }

    /// <summary>
    /// decimal(18, 2) allows at most 16 digits before the point and 2 after it; Load below uses the
    /// same type.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal Counted { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal Load { get; set; }

    public bool IsYardDuty { get; set; }

    public int? CalendarActivityTeacherID { get; set; }

    public int? CalendarActivityTimeframeID { get; set; }

    /// <summary>
    /// Obsolete appears in two composite indexes with CalendarID, so queries that filter by date or
    /// teacher code plus Obsolete can use them.
    /// </summary>
    public bool Obsolete { get; set; }

    public int? GroupID { get; set; }

    public bool AllDay { get; set; }

    public long TimeframeIndexes { get; set; }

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
    [InverseProperty("DO_TeacherAbsences")]
    public virtual DO_Calendar Calendar { get; set; }

    [ForeignKey("CalendarActivityTeacherID")]
    [InverseProperty("DO_TeacherAbsences")]
    public virtual DO_CalendarActivityTeacher CalendarActivityTeacher { get; set; }

    [ForeignKey("CalendarActivityTimeframeID")]
    [InverseProperty("DO_TeacherAbsences")]
    public virtual DO_CalendarActivityTimeframe CalendarActivityTimeframe { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_TeacherAbsenceCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_TeacherAbsenceEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("DO_TeacherAbsenceRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("TeacherAbsenceReasonID")]
    [InverseProperty("DO_TeacherAbsences")]
    public virtual DO_TeacherAbsenceReason TeacherAbsenceReason { get; set; }

    [InverseProperty("TeacherAbsence")]
    public virtual ICollection<DO_TeacherReplacement> DO_TeacherReplacements { get; set; } = new HashSet<DO_TeacherReplacement>();

    [InverseProperty("Absence")]
    public virtual ICollection<DO_LessonDigestOverlay> DO_LessonDigestOverlays { get; set; } = new HashSet<DO_LessonDigestOverlay>();
}
