/*
 * Join row linking one role to one client system; UserRoleID and ClientSystemID are both marked
 * [Key], so role 2 with system 7 can appear only once, as (2, 7).
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    public class UserRole_App
    {
        [Key]
        public int UserRoleID { get; set; }
        [Key]
        public int ClientSystemID { get; set; }

        [ForeignKey("ClientSystemID")]
        [InverseProperty("UserRole_Apps")]
        public virtual ClientSystem ClientSystem { get; set; }
        [ForeignKey("UserRoleID")]
        [InverseProperty("UserRole_Apps")]
        public virtual UserRole UserRole { get; set; }
    }
}
