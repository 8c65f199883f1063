/*
 * Maps a TT_Student row, which brings one Student into a TT_File by StudentID. It carries audit
 * columns tied to User and has a set of TT_ClassStudent rows that point back at it. A unique index
 * on (TT_FileID, StudentID) allows each Student at most once per file, and a separate non-unique
 * index covers TT_FileID alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_Student")]
    [Index(nameof(TT_FileID), Name = "IX_TT_Student_File")]
    [Index(nameof(TT_FileID), nameof(StudentID), Name = "IX_TT_Student_FileTeacher", IsUnique = true)]
    public class TT_Student
    {
        /// <summary>
        /// TT_ClassStudents starts empty, so class memberships can be added before the student row
        /// is saved.
        /// </summary>
        public TT_Student()
        {
            TT_ClassStudents = new HashSet<TT_ClassStudent>();
        }

        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        public int StudentID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty(nameof(User.TT_StudentCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.TT_StudentEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.TT_StudentRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        /// <summary>
        /// StudentID is the int key of Student. Related TT_ClassStudent rows reach this row through
        /// its own long ID, so the two numbers differ and must not be swapped.
        /// </summary>
        [ForeignKey(nameof(StudentID))]
        [InverseProperty("TT_Students")]
        public virtual Student Student { get; set; }
        [ForeignKey(nameof(TT_FileID))]
        [InverseProperty("TT_Students")]
        public virtual TT_File TT_File { get; set; }
        [InverseProperty(nameof(TT_ClassStudent.TT_Student))]
        public virtual ICollection<TT_ClassStudent> TT_ClassStudents { get; set; }
    }
}
