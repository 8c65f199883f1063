/*
 * Maps the UserFido2 table, where each row keeps one credential id and its public key for a user;
 * UserID is indexed, so a user's rows can be looked up through that index.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Table("UserFido2")]
    [Index("UserID", Name = "IX_UserFido2_UserID")]
    public class UserFido2
    {
        [Key]
        public int ID { get; set; }
        public int UserID { get; set; }
        /// <summary>
        /// Required makes both strings non-null columns; their length is not capped here.
        /// </summary>
        [Required]
        public string CredentialId { get; set; }
        [Required]
        public string PasswordlessPublicKey { get; set; }

        [ForeignKey("UserID")]
        [InverseProperty("Fido2")]
        public virtual User User { get; set; }
    }
}
