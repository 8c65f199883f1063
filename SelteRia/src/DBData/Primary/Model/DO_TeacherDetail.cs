/*
 * Entity Framework Core entity for a DO_TeacherDetail row, linking a teacher to a school and a
 * calendar with an order, audit columns and a deleted flag. Each ID column is tied to its
 * navigation by [ForeignKey], and [InverseProperty] names the collection on the other entity, so
 * EF Core pairs both ends as one relationship.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Index("CalendarID", Name = "IX_DO_TeacherDetails_CalendarID")]
[Index("RecycledOn", Name = "IX_DO_TeacherDetails_RecycledOn")]
[Index("TeacherID", Name = "IX_DO_TeacherDetails_TeacherID")]
public class DO_TeacherDetail
{
    [Key]
    public int Id { get; set; }

    public int SchoolID { get; set; }

    public int CalendarID { get; set; }

    public int TeacherID { get; set; }

    public int Order { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    /// <summary>
    /// Null while unset; the index on RecycledOn lets queries filter on it without scanning the
    /// table.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    public bool IsDeleted { get; set; }

    [ForeignKey("CalendarID")]
    [InverseProperty("DO_TeacherDetails")]
    public virtual DO_Calendar Calendar { get; set; }

    /// <summary>
    /// Three navigations point at User, and [InverseProperty] on each keeps them as three separate
    /// relationships instead of leaving EF Core to guess how to pair them.
    /// </summary>
    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_TeacherDetailCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_TeacherDetailEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("DO_TeacherDetailRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("DO_TeacherDetails")]
    public virtual School School { get; set; }

    [ForeignKey("TeacherID")]
    [InverseProperty("DO_TeacherDetails")]
    public virtual Teacher Teacher { get; set; }
}
