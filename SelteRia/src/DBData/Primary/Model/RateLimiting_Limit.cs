/*
 * Maps the RateLimiting_Limit table. Each row belongs to one RateLimiting entry and pairs a Period
 * string of up to 10 characters with an integer Limit. The RateLimitingID index supports loading
 * the limits for one entry.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("RateLimiting_Limit")]
[Index("RateLimitingID", Name = "IX_RateLimiting_Limit_RateLimitingID")]
public partial class RateLimiting_Limit
{
    [Key]
    public int Id { get; set; }

    public int RateLimitingID { get; set; }

    [Required]
    [StringLength(10)]
    public string Period { get; set; }

    public int Limit { get; set; }

    [ForeignKey("RateLimitingID")]
    [InverseProperty("RateLimiting_Limits")]
    public virtual RateLimiting RateLimiting { get; set; }
}
