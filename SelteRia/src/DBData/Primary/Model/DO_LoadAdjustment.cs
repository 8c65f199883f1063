/*
 * Records a manual change to a teacher's load on one calendar date, as a decimal count with
 * required notes and the usual audit columns. The teacher is named by the TeacherCode text rather
 * than a foreign key, so there is no navigation to a teacher.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    public class DO_LoadAdjustment
    {
        [Key]
        public int Id { get; set; }
        public int CalendarID { get; set; }
        [Column(TypeName = "date")]
        public DateTime Date { get; set; }
        [Required]
        [StringLength(255)]
        public string TeacherCode { get; set; }
        /// <summary>
        /// decimal(18, 5) keeps five places after the point and at most 13 before, so a count such
        /// as 0.33333 is held exactly.
        /// </summary>
        [Column(TypeName = "decimal(18, 5)")]
        public decimal Count { get; set; }
        /// <summary>
        /// Notes is required but has no StringLength, so unlike the other strings here it has no
        /// declared length cap.
        /// </summary>
        [Required]
        public string Notes { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("CalendarID")]
        [InverseProperty("DO_LoadAdjustments")]
        public virtual DO_Calendar Calendar { get; set; }
        [ForeignKey("CreatedBy")]
        [InverseProperty("DO_LoadAdjustmentCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("DO_LoadAdjustmentEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("DO_LoadAdjustmentRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
    }
}
