/*
 * Maps the RateLimiting table, which assigns a Tier string of up to 10 characters to a
 * ClientSystem. It is indexed on ClientSystemID for lookups by client, and RateLimiting_Limit rows
 * refer back to a row here.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("RateLimiting")]
[Index("ClientSystemID", Name = "IX_RateLimiting_ClientSystemID")]
public partial class RateLimiting
{
    [Key]
    public int Id { get; set; }

    public int ClientSystemID { get; set; }

    [Required]
    [StringLength(10)]
    public string Tier { get; set; }

    [ForeignKey("ClientSystemID")]
    [InverseProperty("RateLimitings")]
    public virtual ClientSystem ClientSystem { get; set; }
}
