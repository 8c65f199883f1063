/*
 * Maps a replacement entry attached to one DO_RoomAvailability row, with an optional replacement
 * room code, a NotRequired flag and required notes. A row can point at another DO_RoomReplacement
 * through DuplicateRoomReplacementID. This forms a self-reference whose reverse side is the
 * InverseDuplicateRoomReplacement collection. No [Table] attribute is given, so the table name
 * follows EF Core convention. The RoomAvailabilityID index serves loading the replacements of one
 * availability row.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Index("RoomAvailabilityID", Name = "DO_RoomReplacements_RoomAvailabilityID")]
public class DO_RoomReplacement
{
    [Key]
    public int Id { get; set; }

    public int RoomAvailabilityID { get; set; }

    /// <summary>
    /// Nullable self-reference: null when the row points at no other replacement. Several rows may
    /// point at the same target, which then lists them all in InverseDuplicateRoomReplacement.
    /// </summary>
    public int? DuplicateRoomReplacementID { get; set; }

    [StringLength(255)]
    public string GroupRowID { get; set; }

    /// <summary>
    /// Nullable and capped at 255 characters, so a row may exist without any replacement room code.
    /// </summary>
    [StringLength(255)]
    public string ReplacementRoomCode { get; set; }

    public bool NotRequired { get; set; }

    [Required]
    public string Notes { get; set; }

    public bool Obsolete { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_RoomReplacementCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("DuplicateRoomReplacementID")]
    [InverseProperty("InverseDuplicateRoomReplacement")]
    public virtual DO_RoomReplacement DuplicateRoomReplacement { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_RoomReplacementEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [InverseProperty("DuplicateRoomReplacement")]
    public virtual ICollection<DO_RoomReplacement> InverseDuplicateRoomReplacement { get; set; } = new HashSet<DO_RoomReplacement>();

    [ForeignKey("RecycledBy")]
    [InverseProperty("DO_RoomReplacementRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("RoomAvailabilityID")]
    [InverseProperty("DO_RoomReplacements")]
    public virtual DO_RoomAvailability RoomAvailability { get; set; }
}
