/*
 * Holds a school's settings for a date format and for emergency teacher labels as one database
 * row. It has an optional calendar link and the same created, edited and recycled audit columns
 * and user navigations as the other audited models here.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    public class DO_DOSetting
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// SchoolID is required while CalendarID is nullable, so a settings row can exist for a
        /// school without naming a calendar.
        /// </summary>
        public int SchoolID { get; set; }
        public int? CalendarID { get; set; }
        /// <summary>
        /// All five strings are marked Required, which makes their columns non-nullable, and each
        /// is capped at 255 characters.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string DateFormat { get; set; }
        [Required]
        [StringLength(255)]
        public string EmergencyTeacherSpareField1 { get; set; }
        [Required]
        [StringLength(255)]
        public string EmergencyTeacherSpareField2 { get; set; }
        [Required]
        [StringLength(255)]
        public string EmergencyTeacherSpareField3 { get; set; }
        [Required]
        [StringLength(255)]
        public string EmergencyTeacherTitle { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        /// <summary>
        /// RecycledOn and RecycledBy are nullable, unlike the created and edited pair, so a row
        /// need not carry them.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("CalendarID")]
        [InverseProperty("DO_DOSettings")]
        public virtual DO_Calendar Calendar { get; set; }
        [ForeignKey("CreatedBy")]
        [InverseProperty("DO_DOSettingCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("DO_DOSettingEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("DO_DOSettingRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey("SchoolID")]
        [InverseProperty("DO_DOSettings")]
        public virtual School School { get; set; }
    }
}
