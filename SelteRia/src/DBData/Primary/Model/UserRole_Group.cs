/*
 * Join row linking one role to one user group; UserRoleID and UserGroupID are both marked [Key],
 * so role 2 with group 4 can appear only once, as (2, 4).
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    public class UserRole_Group
    {
        [Key]
        public int UserRoleID { get; set; }
        [Key]
        public int UserGroupID { get; set; }

        [ForeignKey("UserGroupID")]
        [InverseProperty("UserRole_Groups")]
        public virtual UserGroup UserGroup { get; set; }
        [ForeignKey("UserRoleID")]
        [InverseProperty("UserRole_Groups")]
        public virtual UserRole UserRole { get; set; }
    }
}
