/*
 * Maps a teacher in a CM_File, with a code, four name parts and the shared audit columns. Lessons
 * and WP_Class rows refer to a teacher and are gathered in its two collections. Apart from the
 * name fields, the shape matches CM_Room.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("CM_Teacher")]
    public partial class CM_Teacher
    {
        /// <summary>
        /// Both sets start empty, so a new teacher can be given lessons or WP_Class rows before
        /// saving.
        /// </summary>
        public CM_Teacher()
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
        [StringLength(100)]
        public string FirstName { get; set; }
        /// <summary>
        /// Required makes MiddleName and PreferredName non-nullable columns, like FirstName and
        /// LastName. Every teacher row must therefore carry a value for all four, each at most 100
        /// characters.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string MiddleName { get; set; }
        [Required]
        [StringLength(100)]
        public string LastName { get; set; }
        [Required]
        [StringLength(100)]
        public string PreferredName { get; set; }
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
        [InverseProperty("CM_Teachers")]
        public virtual CM_File CM_File { get; set; }
        [ForeignKey("CreatedBy")]
        [InverseProperty("CM_TeacherCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("CM_TeacherEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("CM_TeacherRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [InverseProperty("CM_Teacher")]
        public virtual ICollection<CM_Lesson> CM_Lessons { get; set; }
        /// <summary>
        /// This set is paired with the CM_Teacher navigation on WP_Class, separately from
        /// CM_Lessons.
        /// </summary>
        [InverseProperty("CM_Teacher")]
        public virtual ICollection<WP_Class> WP_Classes { get; set; }
    }
}
