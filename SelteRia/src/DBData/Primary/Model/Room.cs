/*
 * Maps the Room table: a school's room with code, name, notes, site, number and capacity, plus
 * columns for who created, edited and recycled it. It links to SchoolRoom, TDSRoom and TT_Room
 * rows and to an optional RoomInfo. RecycledOn and RecycledBy are nullable, and RecycledBy is
 * indexed. IsArchived, Key and every navigation except RoomInfo are JsonIgnore'd, so a serialised
 * room carries its scalar fields and RoomInfo.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary.Model;

[Table("Room")]
[Index("RecycledBy", Name = "IX_Room_RecycledBy")]
public partial class Room
{
    /// <summary>
    /// Creates the three collections empty so a new Room can take linked rows without null checks;
    /// RoomInfo is a single reference and starts null.
    /// </summary>
    public Room()
    {
        TDSRooms = new HashSet<TDSRoom>();
        TT_Rooms = new HashSet<TT_Room>();
        SchoolRooms = new HashSet<SchoolRoom>();
    }

    [Key]
    public int ID { get; set; }

    public int SchoolID { get; set; }

    [Required]
    [StringLength(40)]
    public string Code { get; set; }

    [Required]
    [StringLength(60)]
    public string Name { get; set; }

    [StringLength(80)]
    public string Notes { get; set; }

    public int Site { get; set; }

    public int Number { get; set; }

    public int Capacity { get; set; }

    /// <summary>
    /// CreatedOn and EditedOn are non-nullable, so every row has both timestamps, stored as SQL
    /// datetime.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    /// <summary>
    /// Nullable, like RecycledBy, so a room that has no recycle time or user keeps both null.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [JsonIgnore]
    public bool IsArchived { get; set; }
    
    [JsonIgnore]
    public Guid? Key { get; set; }

    /// <summary>
    /// All three User navigations point at User, so each names its own inverse collection to keep
    /// the created, edited and recycled links apart.
    /// </summary>
    [JsonIgnore]
    [ForeignKey("CreatedBy")]
    [InverseProperty("RoomCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [JsonIgnore]
    [ForeignKey("EditedBy")]
    [InverseProperty("RoomEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [JsonIgnore]
    [ForeignKey("RecycledBy")]
    [InverseProperty("RoomRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [JsonIgnore]
    [ForeignKey("SchoolID")]
    [InverseProperty("Rooms")]
    public virtual School School { get; set; }

    [JsonIgnore]
    [InverseProperty("Room")]
    public virtual ICollection<SchoolRoom> SchoolRooms { get; set; }

    [JsonIgnore]
    [InverseProperty("Room")]
    public virtual ICollection<TDSRoom> TDSRooms { get; set; }

    [JsonIgnore]
    [InverseProperty("Room")]
    public virtual ICollection<TT_Room> TT_Rooms { get; set; }

    /// <summary>
    /// Not JsonIgnore'd, so a loaded RoomInfo is serialised with the room; it pairs with
    /// RoomInfo.Room through RoomInfo.RoomId.
    /// </summary>
    [InverseProperty("Room")]
    public virtual RoomInfo RoomInfo { get; set; }
}
