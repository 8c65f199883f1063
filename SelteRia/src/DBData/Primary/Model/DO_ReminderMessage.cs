/*
 * Maps rows of the DO_ReminderMessage table to an Entity Framework Core entity. Each row is a text
 * message tied to a school and a calendar, and optionally to one calendar activity day, with a
 * date and an ordering value. Audit columns record who created, edited and recycled the row, and
 * each user id is backed by a User navigation. RecycledOn and RecycledBy stay null until the row
 * is recycled.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("DO_ReminderMessage")]
public class DO_ReminderMessage
{
    [Key]
    public int Id { get; set; }

    public int SchoolID { get; set; }

    public int CalendarID { get; set; }

    /// <summary>
    /// Nullable, so a message need not name a calendar activity day; the CalendarActivityDay
    /// navigation is then null.
    /// </summary>
    public int? CalendarActivityDayID { get; set; }

    [Required]
    public string Content { get; set; }

    /// <summary>
    /// Stored in a datetime column rather than a date one, so the time of day is kept along with
    /// the day.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime Date { get; set; }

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
    [InverseProperty("DO_ReminderMessages")]
    public virtual DO_Calendar Calendar { get; set; }

    [ForeignKey("CalendarActivityDayID")]
    [InverseProperty("DO_ReminderMessages")]
    public virtual DO_CalendarActivityDay CalendarActivityDay { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_ReminderMessageCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_ReminderMessageEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("DO_ReminderMessageRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("DO_ReminderMessages")]
    public virtual School School { get; set; }
}
