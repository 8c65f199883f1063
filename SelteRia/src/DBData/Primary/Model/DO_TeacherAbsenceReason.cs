/*
 * Maps a lookup of coded, named teacher absence reasons with a sort Order and a Counted flag.
 * DO_TeacherAbsence and DO_CalendarActivity rows reference it through their TeacherAbsenceReason
 * navigations. SchoolID and CalendarID are nullable, and SchoolID is a plain column with no
 * navigation in this class. No [Table] attribute is given, so the table name follows EF Core
 * convention. Indexes on CalendarID and RecycledOn serve filtering by calendar and by recycled
 * state.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Index("CalendarID", Name = "IX_DO_TeacherAbsenceReasons_CalendarID")]
[Index("RecycledOn", Name = "IX_DO_TeacherAbsenceReasons_RecycledOn")]
public class DO_TeacherAbsenceReason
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

    /// <summary>
    /// A bool here, while DO_TeacherAbsence.Counted is a decimal(18, 2) amount; the two share a
    /// name but not a type.
    /// </summary>
    public bool Counted { get; set; }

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
    [InverseProperty("DO_TeacherAbsenceReasons")]
    public virtual DO_Calendar Calendar { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_TeacherAbsenceReasonCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_TeacherAbsenceReasonEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("DO_TeacherAbsenceReasonRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [InverseProperty("TeacherAbsenceReason")]
    public virtual ICollection<DO_CalendarActivity> DO_CalendarActivities { get; set; } = new HashSet<DO_CalendarActivity>();

    /// <summary>
    /// Starts as an empty HashSet, as does the collection above, so neither is null on a new
    /// instance.
    /// </summary>
    [InverseProperty("TeacherAbsenceReason")]
    public virtual ICollection<DO_TeacherAbsence> DO_TeacherAbsences { get; set; } = new HashSet<DO_TeacherAbsence>();
}
