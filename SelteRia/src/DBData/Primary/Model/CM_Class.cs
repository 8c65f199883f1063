/*
 * Maps a class in the CM_Class table. Each class belongs to one CM_File and records which User
 * created, edited and recycled it. It also holds the students enrolled in it and its lessons. EF
 * Core builds the columns and relationships from these data annotations, so each name given in an
 * attribute must match a property on the related type exactly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("CM_Class")]
    public partial class CM_Class
    {
        /// <summary>
        /// Both collections start as empty sets, so callers can add students or lessons to a new
        /// class without a null check.
        /// </summary>
        public CM_Class()
        {
            CM_ClassStudents = new HashSet<CM_ClassStudent>();
            CM_Lessons = new HashSet<CM_Lesson>();
        }

        [Key]
        public long ID { get; set; }
        public int CM_FileID { get; set; }
        [Required]
        [StringLength(120)]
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
        [InverseProperty("CM_Classes")]
        public virtual CM_File CM_File { get; set; }
        /// <summary>
        /// Three navigations point at User, so each InverseProperty names the matching collection
        /// on User. Without them EF Core could not tell which User collection pairs with which
        /// foreign key.
        /// </summary>
        [ForeignKey("CreatedBy")]
        [InverseProperty("CM_ClassCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("CM_ClassEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("CM_ClassRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [InverseProperty("CM_Class")]
        public virtual ICollection<CM_ClassStudent> CM_ClassStudents { get; set; }
        [InverseProperty("CM_Class")]
        public virtual ICollection<CM_Lesson> CM_Lessons { get; set; }
    }
}
