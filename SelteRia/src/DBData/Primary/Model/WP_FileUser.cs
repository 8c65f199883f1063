#nullable disable
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// User and WP_File permissions for this WP_File.
/// </summary>
[Table("WP_FileUser")]
public class WP_FileUser
{
    /// <summary>
    /// Foreign key to the File with which this row is associated; see WP_File table
    /// </summary>
    [Key]
    public int WP_FileID { get; set; }

    /// <summary>
    /// Foreign key to the USER with which this row is associated; see User table
    /// </summary>
    [Key]
    public int WP_UserID { get; set; }

    /// <summary>
    /// Both key columns together identify the row, so a user can be listed once at most for each
    /// file.
    /// </summary>
    [ForeignKey("WP_FileID")]
    [InverseProperty("WP_FileUsers")]
    public virtual WP_File WP_File { get; set; }

    /// <summary>
    /// The link is made through WP_UserID. The inverse collection on User is named WP_FileUsers.
    /// </summary>
    [ForeignKey("WP_UserID")]
    [InverseProperty("WP_FileUsers")]
    public virtual User WP_User { get; set; }
}
