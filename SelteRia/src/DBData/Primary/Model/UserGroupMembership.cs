/*
 * Maps one user's place in one group: UserID and GroupID are both marked [Key], so user 5 in group
 * 3 is the single row (5, 3). The row also keeps an optional recycle time and recycling user.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Index("RecycledBy", Name = "IX_UserGroupMemberships_RecycledBy")]
    public class UserGroupMembership
    {
        [Key]
        public int UserID { get; set; }
        [Key]
        public int GroupID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("GroupID")]
        [InverseProperty("UserGroupMemberships")]
        public virtual UserGroup Group { get; set; }
        /// <summary>
        /// User is referenced twice, as member and as recycler, so each navigation names its own
        /// inverse collection; without that, EF could not pair the two relationships.
        /// </summary>
        [ForeignKey("RecycledBy")]
        [InverseProperty("UserGroupMembershipRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey("UserID")]
        [InverseProperty("UserGroupMembershipUsers")]
        public virtual User User { get; set; }
    }
}
