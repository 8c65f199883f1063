/*
 * Maps a room in a CM_File, with a code, a name and the shared audit columns. Both lessons and
 * WP_Class rows point at a room, and each kind appears in its own collection here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("CM_Room")]
    public partial class CM_Room
    {
        /// <summary>
        /// Both collections start empty, so a new room can take lessons or WP_Class entries before
        /// it is saved.
        /// </summary>
        public CM_Room()
        {
            CM_Lessons = new HashSet<CM_Lesson>();
            WP_Classes = new HashSet<WP_Class>();
        }

        [Key]
        public long ID { get; set; }
        public int CM_FileID { get; set; }
        [Required]
        [StringLength(100)]
        public string Code { get; set; }
        [Required]
        [StringLength(300)]
        public string Name { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("CM_FileID")]
        [InverseProperty("CM_Rooms")]
        public virtual CM_File CM_File { get; set; }
        [ForeignKey("CreatedBy")]
        [InverseProperty("CM_RoomCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("CM_RoomEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("CM_RoomRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [InverseProperty("CM_Room")]
        public virtual ICollection<CM_Lesson> CM_Lessons { get; set; }
        /// <summary>
        /// InverseProperty pairs this set with the CM_Room navigation on WP_Class. It is separate
        /// from CM_Lessons, so a room's lessons and its WP_Class rows are loaded independently.
        /// </summary>
        [InverseProperty("CM_Room")]
        public virtual ICollection<WP_Class> WP_Classes { get; set; }
    }
}
