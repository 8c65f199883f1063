/*
 * Maps a period inside a CM_Day, with a code, name, Number and audit columns, and also ties it
 * directly to a CM_File. Lessons placed in the period refer to it through CM_PeriodID and appear
 * in CM_Lessons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("CM_Period")]
    public partial class CM_Period
    {
        public CM_Period()
        {
            CM_Lessons = new HashSet<CM_Lesson>();
        }

        [Key]
        public long ID { get; set; }
        /// <summary>
        /// Both keys are required, so a period cannot exist without a day and a file. CM_DayID is a
        /// long to match CM_Day.ID. The file a period names and the file of its day are stored
        /// separately and are not matched by this mapping.
        /// </summary>
        public int CM_FileID { get; set; }
        public long CM_DayID { get; set; }
        [Required]
        [StringLength(100)]
        public string Code { get; set; }
        [Required]
        [StringLength(300)]
        public string Name { get; set; }
        public int Number { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("CM_DayID")]
        [InverseProperty("CM_Periods")]
        public virtual CM_Day CM_Day { get; set; }
        [ForeignKey("CM_FileID")]
        [InverseProperty("CM_Periods")]
        public virtual CM_File CM_File { get; set; }
        [ForeignKey("CreatedBy")]
        [InverseProperty("CM_PeriodCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("CM_PeriodEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("CM_PeriodRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [InverseProperty("CM_Period")]
        public virtual ICollection<CM_Lesson> CM_Lessons { get; set; }
    }
}
