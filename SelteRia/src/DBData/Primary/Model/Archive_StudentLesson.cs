/*
 * Records one lesson entry for an archived student, linked to the archive, the student and
 * optionally a class. The class and roll class are also kept as text codes.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// Three single-column indexes, one per foreign key, support lookups from the archive, class or
    /// student side.
    /// </summary>
    [Index("Archive_TDID", Name = "IX_Archive_StudentLessons_Archive_TDID")]
    [Index("ClassID", Name = "IX_Archive_StudentLessons_ClassID")]
    [Index("StudentID", Name = "IX_Archive_StudentLessons_StudentID")]
    public class Archive_StudentLesson
    {
        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        public int StudentID { get; set; }
        /// <summary>
        /// Nullable, so a lesson can exist without an Archive_Class row; ClassCode still carries
        /// the class as text in that case.
        /// </summary>
        public int? ClassID { get; set; }
        [Required]
        [StringLength(255)]
        public string ClassCode { get; set; }
        [Required]
        [StringLength(255)]
        public string RollClassCode { get; set; }
        [Required]
        [StringLength(255)]
        public string LessonType { get; set; }
        public int Order { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_StudentLessons")]
        public virtual Archive_TD Archive_TD { get; set; }
        [ForeignKey("ClassID")]
        [InverseProperty("Archive_StudentLessons")]
        public virtual Archive_Class Class { get; set; }
        [ForeignKey("StudentID")]
        [InverseProperty("Archive_StudentLessons")]
        public virtual Archive_Student Student { get; set; }
    }
}
