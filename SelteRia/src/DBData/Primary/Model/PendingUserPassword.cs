/*
 * Holds at most one pending password per user, because UserID is both the key and the foreign key
 * to User.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelteRia.DBData;

namespace SelteRia.DBData.Primary.Model
{
    public class PendingUserPassword
    {
        [Key]
        public int UserID { get; set; }
        [Required]
        public string Password { get; set; }

        [ForeignKey("UserID")]
        [InverseProperty("PendingUserPassword")]
        public virtual User User { get; set; }
    }
}
