/*
 * Maps one class row of an archived timetable for Entity Framework Core, tied to its timetable and
 * optionally to a faculty. Courses, student lessons and timetable rows point back at it through
 * their Class navigation and fill the three collections. A TeachingGroup links to it through its
 * SchoolClass navigation. The Index attribute lets loads of a whole timetable's classes use
 * Archive_TDID.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// A class of an archived timetable.
    /// </summary>
    [Index("Archive_TDID", Name = "IX_Archive_Classes_Archive_TDID")]
    public class Archive_Class
    {
        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        /// <summary>
        /// Nullable: a class need not belong to a faculty.
        /// </summary>
        public int? FacultyID { get; set; }
        [Required]
        [StringLength(255)]
        public string Code { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        /// <summary>
        /// The subject, suffix and BOSCode columns have no Required attribute, so unlike Code and
        /// Name they may be null.
        /// </summary>
        [StringLength(255)]
        public string SubjectCode { get; set; }
        [StringLength(255)]
        public string SubjectName { get; set; }
        [StringLength(255)]
        public string Suffix { get; set; }
        [StringLength(255)]
        public string BOSCode1 { get; set; }
        [StringLength(255)]
        public string BOSCode2 { get; set; }
        [StringLength(255)]
        public string BOSCode3 { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// StartDate and EndDate are each nullable on their own and stored as SQL datetime.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? StartDate { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? EndDate { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_Classes")]
        public virtual Archive_TD Archive_TD { get; set; }
        [ForeignKey("FacultyID")]
        [InverseProperty("Archive_Classes")]
        public virtual Archive_Faculty Faculty { get; set; }
        /// <summary>
        /// A single reference rather than a collection, so EF Core treats the link from
        /// TeachingGroup's SchoolClass navigation as one-to-one.
        /// </summary>
        [InverseProperty("SchoolClass")]
        public virtual TeachingGroup TeachingGroup { get; set; }
        [InverseProperty("Class")]
        public virtual ICollection<Archive_Course> Archive_Courses { get; set; } = new HashSet<Archive_Course>();
        [InverseProperty("Class")]
        public virtual ICollection<Archive_StudentLesson> Archive_StudentLessons { get; set; } = new HashSet<Archive_StudentLesson>();
        [InverseProperty("Class")]
        public virtual ICollection<Archive_Timetable> Archive_Timetables { get; set; } = new HashSet<Archive_Timetable>();

        /// <summary>
        /// The key the imported file gives the row, matched on re-import.
        /// </summary>
        public Guid? ClassKey { get; set; }
    }
}
