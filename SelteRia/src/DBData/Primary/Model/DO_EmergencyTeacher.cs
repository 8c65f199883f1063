/*
 * Records a teacher listed as an emergency teacher for a school's calendar, with an order, notes,
 * three optional spare text fields and audit columns. Its availability rows hang off the
 * DO_EmergencyTeacherAvailabilities collection, and each links back through EmergencyTeacherID.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Index("CalendarID", Name = "DO_EmergencyTeachers_CalendarID")]
    [Index("TeacherID", Name = "IX_DO_EmergencyTeachers_TeacherID")]
    public class DO_EmergencyTeacher
    {
        /// <summary>
        /// Starting with an empty set lets callers add availability rows to a new emergency teacher
        /// at once. EF Core fills in the foreign key when both are saved together.
        /// </summary>
        public DO_EmergencyTeacher()
        {
            DO_EmergencyTeacherAvailabilities = new HashSet<DO_EmergencyTeacherAvailability>();
        }

        [Key]
        public int Id { get; set; }
        public int SchoolID { get; set; }
        public int CalendarID { get; set; }
        /// <summary>
        /// TeacherID is a non-nullable foreign key, so every row must point at an existing Teacher.
        /// </summary>
        public int TeacherID { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Notes is required and allows up to 2000 characters, while the spare fields below are
        /// optional and capped at 250.
        /// </summary>
        [Required]
        [StringLength(2000)]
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
        /// <summary>
        /// EmergencyTeacherKey is a nullable Guid kept apart from the integer Id key.
        /// </summary>
        public Guid? EmergencyTeacherKey { get; set; }
        [StringLength(250)]
        public string SpareField1 { get; set; }
        [StringLength(250)]
        public string SpareField2 { get; set; }
        [StringLength(250)]
        public string SpareField3 { get; set; }

        [ForeignKey("CalendarID")]
        [InverseProperty("DO_EmergencyTeachers")]
        public virtual DO_Calendar Calendar { get; set; }
        [ForeignKey("CreatedBy")]
        [InverseProperty("DO_EmergencyTeacherCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("DO_EmergencyTeacherEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("DO_EmergencyTeacherRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey("SchoolID")]
        [InverseProperty("DO_EmergencyTeachers")]
        public virtual School School { get; set; }
        [ForeignKey("TeacherID")]
        [InverseProperty("DO_EmergencyTeachers")]
        public virtual Teacher Teacher { get; set; }
        [InverseProperty("EmergencyTeacher")]
        public virtual ICollection<DO_EmergencyTeacherAvailability> DO_EmergencyTeacherAvailabilities { get; set; }
    }
}
