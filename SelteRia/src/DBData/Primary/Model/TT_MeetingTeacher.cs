/*
 * Maps a row of TT_MeetingTeacher, a join row linking one TT_Meeting to one TT_Teacher within a
 * timetable file, so a meeting with several teachers has one such row per teacher. It carries only
 * the recycled audit columns, not created or edited ones.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_MeetingTeacher")]
    [Index(nameof(RecycledBy), Name = "IX_TT_MeetingTeacher_RecycledBy")]
    public class TT_MeetingTeacher
    {
        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        /// <summary>
        /// TT_MeetingID is long to match TT_Meeting.ID; both links are non-nullable, so each row
        /// needs a meeting and a teacher.
        /// </summary>
        public long TT_MeetingID { get; set; }
        public long TT_TeacherID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("RecycledBy")]
        [InverseProperty("TT_MeetingTeachers")]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey("TT_FileID")]
        [InverseProperty("TT_MeetingTeachers")]
        public virtual TT_File TT_File { get; set; }
        [ForeignKey("TT_MeetingID")]
        [InverseProperty("TT_MeetingTeachers")]
        public virtual TT_Meeting TT_Meeting { get; set; }
        [ForeignKey("TT_TeacherID")]
        [InverseProperty("TT_MeetingTeachers")]
        public virtual TT_Teacher TT_Teacher { get; set; }
    }
}
