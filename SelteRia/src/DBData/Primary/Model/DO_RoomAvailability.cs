/*
 * Maps the DO_RoomAvailability table, whose rows record whether a room, given by code, is
 * available on a date and timeframe, with a required reason. A row may also point at a calendar
 * activity room and a calendar activity timeframe. DO_RoomReplacement rows attach to it through
 * their RoomAvailability navigation. The class-level indexes speed lookups by calendar and by
 * activity timeframe. They also enforce one row per combination of calendar, date, timeframe
 * order, activity room, activity timeframe and room code.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("DO_RoomAvailability")]
[Index("CalendarID", Name = "IX_DO_RoomAvailability_CalendarID")]
[Index("CalendarID", "Date", "TimeframeOrderNo", "CalendarActivityRoomID", "CalendarActivityTimeframeID", "RoomCode", Name = "IX_DO_RoomAvailability_TimeframeOrderNo", IsUnique = true)]
[Index("CalendarActivityTimeframeID", Name = "IX_RoomAvailability_CalTimeframe")]
public class DO_RoomAvailability
{
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Nullable, so the Calendar navigation may be null for a row that is not bound to a calendar.
    /// </summary>
    public int? CalendarID { get; set; }

    /// <summary>
    /// Mapped to a date column, so only the day is stored and any time part of the DateTime is
    /// dropped.
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime Date { get; set; }

    [Required]
    [StringLength(255)]
    public string RoomCode { get; set; }

    public int TimeframeOrderNo { get; set; }

    public int RoomAvailabilityReasonID { get; set; }

    public int? CalendarActivityRoomID { get; set; }

    public int? CalendarActivityTimeframeID { get; set; }

    [StringLength(255)]
    public string GroupRowID { get; set; }

    public bool Available { get; set; }

    public bool Obsolete { get; set; }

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
    [InverseProperty("DO_RoomAvailabilities")]
    public virtual DO_Calendar Calendar { get; set; }

    [ForeignKey("CalendarActivityRoomID")]
    [InverseProperty("DO_RoomAvailabilities")]
    public virtual DO_CalendarActivityRoom CalendarActivityRoom { get; set; }

    [ForeignKey("CalendarActivityTimeframeID")]
    [InverseProperty("DO_RoomAvailabilities")]
    public virtual DO_CalendarActivityTimeframe CalendarActivityTimeframe { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_RoomAvailabilityCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_RoomAvailabilityEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("DO_RoomAvailabilityRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("RoomAvailabilityReasonID")]
    [InverseProperty("DO_RoomAvailabilities")]
    public virtual DO_RoomAvailabilityReason RoomAvailabilityReason { get; set; }

    [InverseProperty("RoomAvailability")]
    public virtual ICollection<DO_RoomReplacement> DO_RoomReplacements { get; set; } = new HashSet<DO_RoomReplacement>();
}
