using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Authentication.Model
{
    /// <summary>
    /// A users unique FIDO2 token
    /// </summary>
    public class UserFido2
    {
        /// <summary>
        /// Composite key with CredentialId, so one user can register many devices but never the
        /// same credential twice.
        /// </summary>
        [Key]
        public long UserID { get; set; }


        [Key]
        public string? CredentialId { get; set; }


        /// <summary>
        /// The devices name
        /// </summary>
        public string? DeviceName { get; set; }


        /// <summary>
        /// The unique public key used to identify the token for passwordless
        /// </summary>
        public string? PasswordlessPublicKey { get; set; }


        /// <summary>
        /// Matches the UserFido2 collection on User.
        /// </summary>
        [ForeignKey("UserID")]
        [InverseProperty("UserFido2")]
        public virtual User User { get; set; }
    }
}
