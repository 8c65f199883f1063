/*
 * Links archived meetings to teachers many-to-many, one row per meeting and teacher pairing, with
 * no data beyond the two IDs. Archive_Meeting and Archive_Teacher both reach these rows through
 * collections named Archive_MeetingTeachers.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Index("TeacherID", Name = "IX_Archive_MeetingTeachers_Teacher")]
    public class Archive_MeetingTeacher
    {
        [Key]
        public int MeetingID { get; set; }
        [Key]
        public int TeacherID { get; set; }

        [ForeignKey("MeetingID")]
        [InverseProperty("Archive_MeetingTeachers")]
        public virtual Archive_Meeting Meeting { get; set; }
        [ForeignKey("TeacherID")]
        [InverseProperty("Archive_MeetingTeachers")]
        public virtual Archive_Teacher Teacher { get; set; }
    }
}
