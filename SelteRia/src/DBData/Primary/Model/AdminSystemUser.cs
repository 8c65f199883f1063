/*
 * Maps table AdminSystemUser; its key UserID is also the foreign key to User, so a user has at
 * most one row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("AdminSystemUser")]
public partial class AdminSystemUser
{
    [Key]
    public int UserID { get; set; }

    [ForeignKey("UserID")]
    [InverseProperty("AdminSystemUser")]
    public virtual User User { get; set; }
}
