/*
 * Join row giving one user one role; UserRoleID and UserID are both marked [Key], so role 2 for
 * user 9 can appear only once, as (2, 9).
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    public class UserRole_Membership
    {
        [Key]
        public int UserRoleID { get; set; }
        [Key]
        public int UserID { get; set; }

        [ForeignKey("UserID")]
        [InverseProperty("UserRole_Memberships")]
        public virtual User User { get; set; }
        [ForeignKey("UserRoleID")]
        [InverseProperty("UserRole_Memberships")]
        public virtual UserRole UserRole { get; set; }
    }
}
