/*
 * Maps a user group that carries six long permission values, a school id and an
 * assign-only-if-have flag, and links to its members through UserGroupMembership rows and to roles
 * through UserRole_Group rows. UpdateItem copies the editable scalar columns from another instance
 * onto this one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Index("RecycledBy", Name = "IX_UserGroups_RecycledBy")]
    public class UserGroup
    {
        /// <summary>
        /// Both collections start as empty sets so callers can add to them or enumerate them
        /// without a null check; an empty set may only mean that nothing was loaded.
        /// </summary>
        public UserGroup()
        {
            UserGroupMemberships = new HashSet<UserGroupMembership>();
            UserRole_Groups = new HashSet<UserRole_Group>();
        }

        [Key]
        public int ID { get; set; }
        [Required]
        [StringLength(100)]
        public string GroupName { get; set; }
        public long ReadSinglePermissions { get; set; }
        public long ReadMultiPermissions { get; set; }
        public long ReadAdminPermissions { get; set; }
        public long WriteSinglePermissions { get; set; }
        public long WriteMultiPermissions { get; set; }
        public long WriteAdminPermissions { get; set; }
        public int SchoolID { get; set; }
        public bool AssignOnlyIfHave { get; set; }
        /// <summary>
        /// RecycledOn and RecycledBy are both nullable, and RecycledBy is indexed;
        /// RecycledByNavigation resolves that id to a User.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("RecycledBy")]
        [InverseProperty("UserGroups")]
        public virtual User RecycledByNavigation { get; set; }
        [InverseProperty("Group")]
        public virtual ICollection<UserGroupMembership> UserGroupMemberships { get; set; }
        [InverseProperty("UserGroup")]
        public virtual ICollection<UserRole_Group> UserRole_Groups { get; set; }

        /// <summary>
        /// Copies the name, the six permission masks, the school and the assign-only-if-have flag of
        /// the given group onto this one; the ID and the recycle fields stay.
        /// </summary>
        public void UpdateItem(UserGroup item)
        {
            // Only scalar columns are assigned, so a null item throws here before anything
            // changes, and the navigation collections keep their current contents; nothing is
            // written until the context tracking this entity is saved.
            GroupName = item.GroupName;
            ReadSinglePermissions = item.ReadSinglePermissions;
            ReadMultiPermissions = item.ReadMultiPermissions;
            ReadAdminPermissions = item.ReadAdminPermissions;
            WriteSinglePermissions = item.WriteSinglePermissions;
            WriteMultiPermissions = item.WriteMultiPermissions;
            WriteAdminPermissions = item.WriteAdminPermissions;
            SchoolID = item.SchoolID;
            AssignOnlyIfHave = item.AssignOnlyIfHave;
        }
    }
}
