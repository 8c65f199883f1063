/*
 * Entity Framework Core entity that attaches one roll class code to a DO_CalendarActivity, with
 * the same created, edited and recycled user columns as the other activity entities.
 */
#nullable disable
using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// The index is non-unique, so the same RollClassCode may be stored more than once for one
    /// activity.
    /// </summary>
    [Index(nameof(CalendarActivityID), Name = "DO_CalendarActivityRollClasses_CalendarActivityID")]
    public class DO_CalendarActivityRollClass
    {
        [Key]
        public int Id { get; set; }
        public int CalendarActivityID { get; set; }
        /// <summary>
        /// Required makes the column NOT NULL, and StringLength caps it at 255 characters for both
        /// the schema and validation.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string RollClassCode { get; set; }
        public int Order { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey(nameof(CalendarActivityID))]
        [InverseProperty("DO_CalendarActivityRollClasses")]
        public virtual DO_CalendarActivity CalendarActivity { get; set; }
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty("DO_CalendarActivityRollClassCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty("DO_CalendarActivityRollClassEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty("DO_CalendarActivityRollClassRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
    }
}
