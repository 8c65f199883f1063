/*
 * Entity Framework Core entity for a DO_UnsupervisedClass row, pairing a required class code with
 * a required roll class code under a calendar. It also carries an order and created, edited and
 * recycled audit columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

public class DO_UnsupervisedClass
{
    [Key]
    public int Id { get; set; }

    public int CalendarID { get; set; }

    /// <summary>
    /// [Required] makes the column non-nullable, and [StringLength] caps it at 255 characters.
    /// </summary>
    [Required]
    [StringLength(255)]
    public string ClassCode { get; set; }

    [Required]
    [StringLength(255)]
    public string RollClassCode { get; set; }

    public int Order { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    /// <summary>
    /// RecycledOn and RecycledBy are nullable, so a row can exist with neither set.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    /// <summary>
    /// Linked to DO_Calendar by CalendarID; the calendar's DO_UnsupervisedClasses collection is the
    /// other end.
    /// </summary>
    [ForeignKey("CalendarID")]
    [InverseProperty("DO_UnsupervisedClasses")]
    public virtual DO_Calendar Calendar { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_UnsupervisedClassCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_UnsupervisedClassEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("DO_UnsupervisedClassRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }
}
