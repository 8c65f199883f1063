/*
 * Maps a lookup entity of coded, named reasons with a sort Order. DO_RoomAvailability and
 * DO_CalendarActivity rows reference it through their RoomAvailabilityReason navigations. SchoolID
 * and CalendarID are both nullable, so a reason may belong to a school, to a calendar, to both or
 * to neither. No [Table] attribute is given, so EF Core chooses the table name by convention.
 * Indexes on CalendarID and RecycledOn back filtering by calendar and by recycled state.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Index("CalendarID", Name = "IX_DO_RoomAvailabilityReasons_CalendarID")]
[Index("RecycledOn", Name = "IX_DO_RoomAvailabilityReasons_RecycledOn")]
public class DO_RoomAvailabilityReason
{
    [Key]
    public int Id { get; set; }

    public int? SchoolID { get; set; }

    public int? CalendarID { get; set; }

    [Required]
    [StringLength(255)]
    public string Code { get; set; }

    [Required]
    [StringLength(255)]
    public string Name { get; set; }

    public int Order { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    /// <summary>
    /// Null means the reason is not recycled; the RecycledOn index serves queries that leave
    /// recycled reasons out.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("CalendarID")]
    [InverseProperty("DO_RoomAvailabilityReasons")]
    public virtual DO_Calendar Calendar { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_RoomAvailabilityReasonCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_RoomAvailabilityReasonEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("DO_RoomAvailabilityReasonRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("DO_RoomAvailabilityReasons")]
    public virtual School School { get; set; }

    /// <summary>
    /// Both collections start as empty HashSets, so neither is null on a new instance.
    /// </summary>
    [InverseProperty("RoomAvailabilityReason")]
    public virtual ICollection<DO_CalendarActivity> DO_CalendarActivities { get; set; } = new HashSet<DO_CalendarActivity>();

    [InverseProperty("RoomAvailabilityReason")]
    public virtual ICollection<DO_RoomAvailability> DO_RoomAvailabilities { get; set; } = new HashSet<DO_RoomAvailability>();
}
