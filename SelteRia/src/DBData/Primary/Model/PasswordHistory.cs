/*
 * Stores a salt, a password string and a creation time per row for a user. The long ID key lets
 * one user hold many rows, and the User navigation follows UserID.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("PasswordHistory")]
    public class PasswordHistory
    {
        [Key]
        public long ID { get; set; }
        public int UserID { get; set; }
        [Required]
        [StringLength(50)]
        public string PasswordSalt { get; set; } = null!;
        [Required]
        [StringLength(255)]
        public string Password { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }

        [ForeignKey("UserID")]
        [InverseProperty("PasswordHistories")]
        public virtual User User { get; set; } = null!;
    }
}
