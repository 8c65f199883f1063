/*
 * Maps one access log entry, keyed by a Guid and tied to a User through UserId. It records a
 * client system ID, the IP address, location, browser, platform, source, status and the time it
 * was logged. UserId has a non-unique index for lookups by user.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Index("UserId", Name = "IX_Authentication_AccessLogs_User")]
    public partial class Authentication_AccessLog
    {
        [Key]
        public Guid Id { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Fifty characters are enough for any textual IPv6 address, whose longest form is 45
        /// characters.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string IPAddress { get; set; } = null!;
        [Required]
        [StringLength(50)]
        public string Location { get; set; } = null!;
        /// <summary>
        /// A plain int; this class declares no navigation or ForeignKey attribute for it.
        /// </summary>
        public int ClientSystemID { get; set; }
        [Required]
        [StringLength(50)]
        public string Browser { get; set; } = null!;
        [Required]
        [StringLength(50)]
        public string Platform { get; set; } = null!;
        [Required]
        [StringLength(50)]
        public string Source { get; set; } = null!;
        [Required]
        [StringLength(50)]
        public string Status { get; set; } = null!;
        [Column(TypeName = "datetime")]
        public DateTime Logged { get; set; }

        [ForeignKey("UserId")]
        [InverseProperty("Authentication_AccessLogs")]
        public virtual User User { get; set; } = null!;
    }
}
