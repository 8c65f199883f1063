/*
 * Maps a role that belongs to a school and forms a tree through ParentID. It links to client
 * systems, user groups and users through the join entities UserRole_App, UserRole_Group and
 * UserRole_Membership. Order is a plain integer carried with each role.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Index("RecycledBy", Name = "IX_UserRoles_RecycledBy")]
    public class UserRole
    {
        /// <summary>
        /// All four collections start empty so they can be added to without a null check.
        /// </summary>
        public UserRole()
        {
            InverseParent = new HashSet<UserRole>();
            UserRole_Apps = new HashSet<UserRole_App>();
            UserRole_Groups = new HashSet<UserRole_Group>();
            UserRole_Memberships = new HashSet<UserRole_Membership>();
        }

        [Key]
        public int ID { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; }
        [Required]
        [StringLength(500)]
        public string Description { get; set; }
        /// <summary>
        /// A null ParentID leaves the role without a parent; a value points at another UserRole,
        /// reached through Parent, and that role lists this one in its InverseParent collection.
        /// </summary>
        public int? ParentID { get; set; }
        public int SchoolID { get; set; }
        public bool AssignOnlyIfHave { get; set; }
        public int Order { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("ParentID")]
        [InverseProperty("InverseParent")]
        public virtual UserRole Parent { get; set; }
        [InverseProperty("Parent")]
        public virtual ICollection<UserRole> InverseParent { get; set; }
        [InverseProperty("UserRole")]
        public virtual ICollection<UserRole_App> UserRole_Apps { get; set; }
        [InverseProperty("UserRole")]
        public virtual ICollection<UserRole_Group> UserRole_Groups { get; set; }
        [InverseProperty("UserRole")]
        public virtual ICollection<UserRole_Membership> UserRole_Memberships { get; set; }
    }
}
