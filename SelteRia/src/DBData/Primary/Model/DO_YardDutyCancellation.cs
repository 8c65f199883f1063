/*
 * Entity Framework Core entity for a DO_YardDutyCancellation row, made up of a calendar, a day, a
 * timeframe order number and an area name. It also holds an optional teacher code, a required
 * cancellation reason and an order. The row links to the calendar, the reason and audit users, and
 * lesson digest overlays refer back to it through their YardDutyCancellation navigation.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// Unique across calendar, date, timeframe order number and area, so the database rejects a second
/// row for the same area in the same timeframe on the same day.
/// </summary>
[Index("CalendarID", "Date", "TimeframeOrderNo", "AreaName", Name = "IX_DO_YardDutyCancellations_TimeframeOrderNo", IsUnique = true)]
public class DO_YardDutyCancellation
{
    [Key]
    public int Id { get; set; }

    public int CalendarID { get; set; }

    [Column(TypeName = "date")]
    public DateTime Date { get; set; }

    public int TimeframeOrderNo { get; set; }

    [StringLength(255)]
    public string TeacherCode { get; set; }

    [StringLength(255)]
    public string AreaName { get; set; }

    public int CancellationReasonID { get; set; }

    public int Order { get; set; }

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
    [InverseProperty("DO_YardDutyCancellations")]
    public virtual DO_Calendar Calendar { get; set; }

    [ForeignKey("CancellationReasonID")]
    [InverseProperty("DO_YardDutyCancellations")]
    public virtual DO_CancellationReason CancellationReason { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_YardDutyCancellationCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_YardDutyCancellationEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("DO_YardDutyCancellationRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    /// <summary>
    /// Initialised to an empty set so overlays can be added to a new row without a null check.
    /// </summary>
    [InverseProperty("YardDutyCancellation")]
    public virtual ICollection<DO_LessonDigestOverlay> DO_LessonDigestOverlays { get; set; } = new HashSet<DO_LessonDigestOverlay>();
}
