/*
 * Holds a snapshot of a room, with each field copied into a Room_-prefixed column, so a SystemLog
 * entry keeps what the room looked like when it was logged. There is no [Table] attribute, so the
 * table name comes from EF Core convention. The SystemLog_RoomLinks collection lists the log
 * entries joined to this snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

public class SystemLog_Room
{
    [Key]
    public long ID { get; set; }

    /// <summary>
    /// Room_ID is the room's own ID, kept as a plain value with no navigation, while ID identifies
    /// the snapshot row itself.
    /// </summary>
    public int Room_ID { get; set; }

    public int Room_SchoolID { get; set; }

    [Required]
    [StringLength(15)]
    public string Room_Code { get; set; } = null!;

    [Required]
    [StringLength(60)]
    public string Room_Name { get; set; } = null!;

    [Required]
    [StringLength(80)]
    public string Room_Notes { get; set; } = null!;

    public int Room_Site { get; set; }

    public int Room_Number { get; set; }

    public int Room_Capacity { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Room_CreatedOn { get; set; }

    public int Room_CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Room_EditedOn { get; set; }

    public int Room_EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? Room_RecycledOn { get; set; }

    public int? Room_RecycledBy { get; set; }

    public Guid? Room_Key { get; set; }

    [InverseProperty("RoomLog")]
    public virtual ICollection<SystemLog_RoomLink> SystemLog_RoomLinks { get; set; } = new HashSet<SystemLog_RoomLink>();
}
