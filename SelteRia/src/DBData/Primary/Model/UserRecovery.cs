/*
 * Maps the UserRecovery table: each row links one Guid token to a user by UserID and keeps its
 * creation time, with User as the navigation to that account.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Table("UserRecovery")]
    public class UserRecovery
    {
        [Key]
        public Guid Token { get; set; }
        public int UserID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }

        [ForeignKey("UserID")]
        [InverseProperty("UserRecoveries")]
        public virtual User User { get; set; }
    }
}
