/*
 * Maps one second-factor record for a user, keyed by user and type. It holds a secret of up to 200
 * characters, an optional ValidTo time, an Initial flag and a navigation to the owning User.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Authentication_UserSecondFactor")]
    public partial class Authentication_UserSecondFactor
    {
        [Key]
        public int UserId { get; set; }
        [Key]
        public int Type { get; set; }
        [Required]
        [StringLength(200)]
        public string Secret { get; set; } = null!;
        [Column(TypeName = "datetime")]
        public DateTime? ValidTo { get; set; }
        [Required]
        public bool Initial { get; set; }

        [ForeignKey("UserId")]
        [InverseProperty("Authentication_UserSecondFactors")]
        public virtual User User { get; set; } = null!;
    }
}
