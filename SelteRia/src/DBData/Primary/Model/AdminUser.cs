/*
 * Maps table AdminUser; UserID is both key and foreign key to User, so a user has at most one row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("AdminUser")]
public partial class AdminUser
{
    [Key]
    public int UserID { get; set; }

    [ForeignKey("UserID")]
    [InverseProperty("AdminUser")]
    public virtual User User { get; set; }
}
