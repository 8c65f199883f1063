/*
 * Maps a Teacher row: a code tied to one Person, several fixed-point decimal figures, integer
 * counters and flags, three spare text fields, audit stamps and a Guid Key. Navigation collections
 * reach archive, DO, ST, school and TT link rows, each with Teacher as its inverse. Two single
 * references reach StaffPersonal and StaffAssignment. IsDeleted and IsArchived are mapped columns
 * like the rest but are left out of Newtonsoft.Json output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Teacher")]
    [Index("Code", Name = "IX_Teacher_Code")]
    [Index("CreatedOn", Name = "IX_Teacher_CreatedOn")]
    [Index("PersonID", Name = "IX_Teacher_PersonID")]
    [Index("RecycledBy", Name = "IX_Teacher_RecycledBy")]
    public class Teacher
    {
        /// <summary>
        /// All six collections start empty. StaffPersonal and StaffAssignment are not set here and
        /// stay null until they are loaded or assigned.
        /// </summary>
        public Teacher()
        {
            Archive_Teachers = new HashSet<Archive_Teacher>();
            DO_EmergencyTeachers = new HashSet<DO_EmergencyTeacher>();
            DO_TeacherDetails = new HashSet<DO_TeacherDetail>();
            ST_Teachers = new HashSet<ST_Teacher>();
            SchoolTeachers = new HashSet<SchoolTeacher>();
            TT_Teachers = new HashSet<TT_Teacher>();
        }

        [Key]
        public int TeacherID { get; set; }
        public int PersonID { get; set; }
        [Required]
        [StringLength(20)]
        public string Code { get; set; } = null!;
        /// <summary>
        /// decimal(18, 2) keeps two decimal places and up to 16 digits before the point, so a value
        /// such as 12.345 loses its third place when saved.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
        public decimal ProposedLoad { get; set; }
        public int ProposedAllotment { get; set; }
        public int DaysUnavailable { get; set; }
        public int PeriodsUnavailable { get; set; }
        [Column(TypeName = "decimal(18, 2)")]
        public decimal MaxYDLoad { get; set; }
        [Column(TypeName = "decimal(18, 2)")]
        public decimal ActualLoad { get; set; }
        [Column(TypeName = "decimal(18, 2)")]
        public decimal FinalLoad { get; set; }
        public bool PeriodsOff { get; set; }
        public bool ConsecutivePeriods { get; set; }
        public bool Eligible { get; set; }
        public int Priority { get; set; }
        /// <summary>
        /// These three use five decimal places instead of two, so a value such as 0.12345
        /// round-trips exactly. The two nullable limits may also be stored as null.
        /// </summary>
        [Column(TypeName = "decimal(18, 5)")]
        public decimal Uncounted { get; set; }
        [Column(TypeName = "decimal(18, 5)")]
        public decimal? CycleLimit { get; set; }
        [Column(TypeName = "decimal(18, 5)")]
        public decimal? OverallLimit { get; set; }
        [StringLength(500)]
        public string? SpareField1 { get; set; }
        [StringLength(500)]
        public string? SpareField2 { get; set; }
        [StringLength(500)]
        public string? SpareField3 { get; set; }
        public int Number { get; set; }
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
        /// <summary>
        /// Newtonsoft.Json skips this flag and IsArchived both when serialising and when
        /// deserialising, so JSON neither shows nor sets them. EF Core still maps both as columns.
        /// </summary>
        [JsonIgnore]
        public bool IsDeleted { get; set; }
        [JsonIgnore]
        public bool IsArchived { get; set; }
        
        public Guid Key { get; set; }

        [ForeignKey("CreatedBy")]
        [InverseProperty("TeacherCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [ForeignKey("EditedBy")]
        [InverseProperty("TeacherEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        [ForeignKey("PersonID")]
        [InverseProperty("Teachers")]
        public virtual Person Person { get; set; } = null!;
        [ForeignKey("RecycledBy")]
        [InverseProperty("TeacherRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        [InverseProperty("Teacher")]
        public virtual ICollection<Archive_Teacher> Archive_Teachers { get; set; }
        [InverseProperty("Teacher")]
        public virtual ICollection<DO_EmergencyTeacher> DO_EmergencyTeachers { get; set; }
        [InverseProperty("Teacher")]
        public virtual ICollection<DO_TeacherDetail> DO_TeacherDetails { get; set; }
        [InverseProperty("Teacher")]
        public virtual ICollection<ST_Teacher> ST_Teachers { get; set; }
        [InverseProperty("Teacher")]
        public virtual ICollection<SchoolTeacher> SchoolTeachers { get; set; }
        [InverseProperty("Teacher")]
        public virtual ICollection<TT_Teacher> TT_Teachers { get; set; }
        /// <summary>
        /// A single reference rather than a collection, so from this side a teacher has at most one
        /// StaffPersonal and one StaffAssignment.
        /// </summary>
        [InverseProperty("Teacher")]
        public virtual StaffPersonal StaffPersonal { get; set; }
        [InverseProperty("Teacher")]
        public virtual StaffAssignment StaffAssignment { get; set; }
    }
}
