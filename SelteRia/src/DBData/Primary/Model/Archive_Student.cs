/*
 * Holds one archived student record within an Archive_TD, mostly as required text fields of up to
 * 255 characters, plus a collection of Archive_StudentLesson rows that point back through their
 * Student navigation. Roll class, year level, house and similar groupings are stored as plain
 * strings rather than foreign keys, so they are not checked against Archive_RollClass or other
 * archived rows.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// The first index covers Archive_TDID alone, and the second covers Archive_TDID then Code,
    /// serving lookups of a code within one archive. Neither is unique, so two students in one
    /// archive may share a Code.
    /// </summary>
    [Index("Archive_TDID", Name = "IX_Archive_Students_ArchiveID")]
    [Index("Archive_TDID", "Code", Name = "IX_Archive_Students_Archive_TDID")]
    public class Archive_Student
    {
        public Archive_Student()
        {
            Archive_StudentLessons = new HashSet<Archive_StudentLesson>();
        }

        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        [Required]
        [StringLength(255)]
        public string FamilyName { get; set; }
        [Required]
        [StringLength(255)]
        public string FirstName { get; set; }
        [Required]
        [StringLength(255)]
        public string PreferredName { get; set; }
        [Required]
        [StringLength(255)]
        public string MiddleName { get; set; }
        [Required]
        [StringLength(255)]
        public string Code { get; set; }
        [Required]
        [StringLength(255)]
        public string BOSCode { get; set; }
        [Required]
        [StringLength(255)]
        public string Gender { get; set; }
        [Required]
        [StringLength(255)]
        public string RollClass { get; set; }
        [Required]
        [StringLength(255)]
        public string YearLevel { get; set; }
        [Required]
        [StringLength(255)]
        public string House { get; set; }
        [Required]
        [StringLength(255)]
        public string HomeGroup { get; set; }
        [Required]
        [StringLength(255)]
        public string WCSet { get; set; }
        [Required]
        [StringLength(255)]
        public string Email { get; set; }
        /// <summary>
        /// This StudentID is a text field. It is unrelated to the integer StudentID foreign key on
        /// Archive_StudentLesson, which holds this entity's ID.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string StudentID { get; set; }
        [Required]
        [StringLength(255)]
        public string Sparefield1 { get; set; }
        [Required]
        [StringLength(255)]
        public string Sparefield2 { get; set; }
        [Required]
        [StringLength(255)]
        public string Sparefield3 { get; set; }
        public int Order { get; set; }
        public Guid? StudentKey { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_Students")]
        public virtual Archive_TD Archive_TD { get; set; }
        [InverseProperty("Student")]
        public virtual ICollection<Archive_StudentLesson> Archive_StudentLessons { get; set; }
    }
}
