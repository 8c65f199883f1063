/*
 * Marks a user as support staff; the key is the UserID, linked back to the User's SupportUser
 * collection.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Authentication.Model
{
    public class SupportUser
    {
        [Key]
        public long UserID { get; set; }

        [ForeignKey("UserID")]
        [InverseProperty("SupportUser")]
        public virtual User User { get; set; }
    }
}
