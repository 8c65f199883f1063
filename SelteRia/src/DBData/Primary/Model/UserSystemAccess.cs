/*
 * Maps a user's access to one client system, keyed by UserID and SystemID together. Each row
 * records who created and last edited it and when, plus an optional recycle time and user.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Table("UserSystemAccess")]
    [Index("RecycledBy", Name = "IX_UserSystemAccess_RecycledBy")]
    public class UserSystemAccess
    {
        [Key]
        public int UserID { get; set; }
        [Key]
        public int SystemID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// Four navigations point at User: creator, editor, recycler and the user granted access.
        /// Each names its own inverse collection on User, because EF cannot pair several
        /// relationships between the same two types by convention.
        /// </summary>
        [ForeignKey("CreatedBy")]
        [InverseProperty("UserSystemAccessCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("UserSystemAccessEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("UserSystemAccessRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        /// <summary>
        /// The navigation named System resolves SystemID to a ClientSystem row.
        /// </summary>
        [ForeignKey("SystemID")]
        [InverseProperty("UserSystemAccesses")]
        public virtual ClientSystem System { get; set; }
        [ForeignKey("UserID")]
        [InverseProperty("UserSystemAccessUsers")]
        public virtual User User { get; set; }
    }
}
