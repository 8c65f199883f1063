/*
 * Maps a day in a CM_File, with a code, name and Number, and holds the CM_Period rows that refer
 * to it through CM_DayID. It carries the same created, edited and recycled audit columns as the
 * other CM_ types, each tied to a User.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("CM_Day")]
    public partial class CM_Day
    {
        /// <summary>
        /// The period set starts empty, so periods can be attached to a new day before it is saved.
        /// </summary>
        public CM_Day()
        {
            CM_Periods = new HashSet<CM_Period>();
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
        /// <summary>
        /// Number is a plain int with no range or uniqueness set here.
        /// </summary>
        public int Number { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        /// <summary>
        /// RecycledOn and RecycledBy are nullable, so a row can have no recycle details, while
        /// CreatedOn, CreatedBy, EditedOn and EditedBy must always hold a value.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("CM_FileID")]
        [InverseProperty("CM_Days")]
        public virtual CM_File CM_File { get; set; }
        [ForeignKey("CreatedBy")]
        [InverseProperty("CM_DayCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("CM_DayEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("CM_DayRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [InverseProperty("CM_Day")]
        public virtual ICollection<CM_Period> CM_Periods { get; set; }
    }
}
