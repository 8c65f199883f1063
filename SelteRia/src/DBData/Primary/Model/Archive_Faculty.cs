/*
 * Maps one faculty of an archived timetable for Entity Framework Core, optionally within a faculty
 * group. Classes and courses refer back through their Faculty navigation, and faculty-teacher
 * links fill the third collection.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// A faculty of an archived timetable.
    /// </summary>
    [Index("Archive_TDID", Name = "IX_Archive_Faculties_Archive_TDID")]
    public class Archive_Faculty
    {
        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        /// <summary>
        /// Nullable, so a faculty may belong to no group.
        /// </summary>
        public int? FacultyGroupID { get; set; }
        [Required]
        [StringLength(255)]
        public string Code { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        /// <summary>
        /// LoadLimit is a non-nullable decimal stored with two decimal places.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
        public decimal LoadLimit { get; set; }
        public int Order { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_Faculties")]
        public virtual Archive_TD Archive_TD { get; set; }
        [ForeignKey("FacultyGroupID")]
        [InverseProperty("Archive_Faculties")]
        public virtual Archive_FacultyGroup FacultyGroup { get; set; }
        [InverseProperty("Faculty")]
        public virtual ICollection<Archive_Class> Archive_Classes { get; set; } = new HashSet<Archive_Class>();
        [InverseProperty("Faculty")]
        public virtual ICollection<Archive_Course> Archive_Courses { get; set; } = new HashSet<Archive_Course>();
        /// <summary>
        /// No InverseProperty here, so EF Core resolves the inverse navigation by convention.
        /// </summary>
        public virtual ICollection<Archive_FacultyTeacher> Archive_FacultyTeachers { get; set; } = new HashSet<Archive_FacultyTeacher>();
        /// <summary>The faculty's key in the published file, matching archived faculties on republish.</summary>
        public Guid? FacultyKey { get; set; }
    }
}
