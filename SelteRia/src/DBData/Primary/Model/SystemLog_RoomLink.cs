/*
 * Join row between a SystemLog entry and a SystemLog_Room snapshot. Both IDs are longs matching
 * those tables' keys, and each side's navigation names the other's SystemLog_RoomLinks collection.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("SystemLog_RoomLink")]
public class SystemLog_RoomLink
{
    [Key]
    public long SystemLogID { get; set; }

    [Key]
    public long RoomLogID { get; set; }

    [ForeignKey("RoomLogID")]
    [InverseProperty("SystemLog_RoomLinks")]
    public virtual SystemLog_Room RoomLog { get; set; } = null!;

    [ForeignKey("SystemLogID")]
    [InverseProperty("SystemLog_RoomLinks")]
    public virtual SystemLog SystemLog { get; set; } = null!;
}
