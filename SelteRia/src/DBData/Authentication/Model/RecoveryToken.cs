using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Authentication.Model
{
    /// <summary>
    /// An auth token for password recovery
    /// </summary>
    public class RecoveryToken
    {
        /// <summary>
        /// The UserID the token belongs too
        /// </summary>
        [Key]
        public long UserID { get; set; }

        /// <summary>
        /// The token value
        /// </summary>
        public Guid Token { get; set; }

        /// <summary>
        /// The token creation date
        /// </summary>
        public DateTime CreatedOn { get; set; }


        /// <summary>
        /// The for key association to the user
        /// </summary>
        [ForeignKey("UserID")]
        [InverseProperty("RecoveryTokens")]
        public User User { get; set; }
    }
}
