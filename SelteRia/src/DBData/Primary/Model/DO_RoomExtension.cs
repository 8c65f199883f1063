/*
 * Maps the DO_RoomExtension table, which attaches an ExamCapacity value to an Archive_Room for one
 * calendar, with the usual created, edited and recycled audit columns. CalendarID and RoomID are
 * both non-nullable, so every row needs an existing calendar and room.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("DO_RoomExtension")]
public class DO_RoomExtension
{
    [Key]
    public int Id { get; set; }

    public int CalendarID { get; set; }

    public int RoomID { get; set; }

    /// <summary>
    /// No attribute limits this int, so zero or negative values pass the model unchecked.
    /// </summary>
    public int ExamCapacity { get; set; }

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
    [InverseProperty("DO_RoomExtensions")]
    public virtual DO_Calendar Calendar { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_RoomExtensionCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_RoomExtensionEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("DO_RoomExtensionRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    /// <summary>
    /// RoomID points at Archive_Room, whose DO_RoomExtensions collection is the inverse side.
    /// </summary>
    [ForeignKey("RoomID")]
    [InverseProperty("DO_RoomExtensions")]
    public virtual Archive_Room Room { get; set; }
}
