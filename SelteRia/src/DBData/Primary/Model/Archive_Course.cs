/*
 * Maps one course row of an archived timetable for Entity Framework Core, linking at most one
 * teacher, room, class, faculty and class group, each of them optional. The courses of one
 * timetable are indexed on Archive_TDID.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// A course row (class, teacher, room and faculty) of an archived timetable.
    /// </summary>
    [Index("Archive_TDID", Name = "IX_Archive_Courses_Archive_TDID")]
    public class Archive_Course
    {
        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        /// <summary>
        /// The teacher, room, class and faculty ids are all nullable, so a row can exist with any
        /// of them unset.
        /// </summary>
        public int? TeacherID { get; set; }
        public int? RoomID { get; set; }
        public int? ClassID { get; set; }
        public int? FacultyID { get; set; }
        public int SiteNo { get; set; }
        public int Row { get; set; }
        public int? ClassGroupID { get; set; }
        /// <summary>
        /// GroupRowID is free text up to 255 characters with no foreign key, unlike the int ids
        /// above.
        /// </summary>
        [StringLength(255)]
        public string GroupRowID { get; set; }
        /// <summary>
        /// A nullable Guid; rows without one are still valid.
        /// </summary>
        public Guid? Key { get; set; }
        public int Order { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_Courses")]
        public virtual Archive_TD Archive_TD { get; set; }
        [ForeignKey("TeacherID")]
        [InverseProperty("Archive_Courses")]
        public virtual Archive_Teacher Teacher { get; set; }
        [ForeignKey("RoomID")]
        [InverseProperty("Archive_Courses")]
        public virtual Archive_Room Room { get; set; }
        [ForeignKey("ClassID")]
        [InverseProperty("Archive_Courses")]
        public virtual Archive_Class Class { get; set; }
        [ForeignKey("FacultyID")]
        [InverseProperty("Archive_Courses")]
        public virtual Archive_Faculty Faculty { get; set; }
        [ForeignKey("ClassGroupID")]
        [InverseProperty("Archive_Courses")]
        public virtual Archive_ClassGroup ClassGroup { get; set; }
    }
}
