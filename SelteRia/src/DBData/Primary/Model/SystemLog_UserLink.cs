/*
 * Join row giving the many-to-many link between a SystemLog entry and a SystemLog_User row; with
 * [Key] on both columns the pair, not either ID alone, identifies a row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("SystemLog_UserLink")]
public class SystemLog_UserLink
{
    [Key]
    public long SystemLogID { get; set; }

    [Key]
    public long UserLogID { get; set; }

    [ForeignKey("SystemLogID")]
    [InverseProperty("SystemLog_UserLinks")]
    public virtual SystemLog SystemLog { get; set; } = null!;

    [ForeignKey("UserLogID")]
    [InverseProperty("SystemLog_UserLinks")]
    public virtual SystemLog_User UserLog { get; set; } = null!;
}
