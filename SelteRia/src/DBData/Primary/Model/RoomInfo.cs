/*
 * Maps the SIF RoomInfo table, tying a required RefId string to an optional Room and an optional
 * Area through nullable foreign keys.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary.Model;

[Table("RoomInfo", Schema = "SIF")]
public partial class RoomInfo
{
    [Key]
    public long Id { get; set; }

    /// <summary>
    /// Nullable, so a RoomInfo row may exist without a room, and Room then stays null.
    /// </summary>
    public int? RoomId { get; set; }

    public int? AreaId { get; set; }

    [Required]
    [StringLength(200)]
    public string RefId { get; set; }

    [ForeignKey("RoomId")]
    [InverseProperty("RoomInfo")]
    public virtual Room Room { get; set; }

    [ForeignKey("AreaId")]
    [InverseProperty("RoomInfo")]
    public virtual Area Area { get; set; }
}
