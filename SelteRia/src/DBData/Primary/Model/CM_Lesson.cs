/*
 * Maps one lesson. A lesson always belongs to a CM_File and a CM_Class, and may also be tied to a
 * period, teacher, room and WP_Class. It carries an Order and the usual audit columns. The lesson
 * appears in the CM_Lessons collection of each parent it is linked to, so loading a class, period,
 * teacher or room can reach its lessons.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("CM_Lesson")]
    public partial class CM_Lesson
    {
        [Key]
        public long ID { get; set; }
        /// <summary>
        /// CM_FileID and CM_ClassID are set separately; nothing in this mapping ties the lesson's
        /// file to the file of its class.
        /// </summary>
        public int CM_FileID { get; set; }
        public long CM_ClassID { get; set; }
        /// <summary>
        /// These four keys are nullable, so a lesson can be saved before it has a period, teacher,
        /// room or WP_Class, and the matching navigations stay null.
        /// </summary>
        public long? WP_ClassID { get; set; }
        public long? CM_PeriodID { get; set; }
        public long? CM_TeacherID { get; set; }
        public long? CM_RoomID { get; set; }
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

        [ForeignKey("CM_ClassID")]
        [InverseProperty("CM_Lessons")]
        public virtual CM_Class CM_Class { get; set; }
        [ForeignKey("CM_FileID")]
        [InverseProperty("CM_Lessons")]
        public virtual CM_File CM_File { get; set; }
        [ForeignKey("CM_PeriodID")]
        [InverseProperty("CM_Lessons")]
        public virtual CM_Period CM_Period { get; set; }
        [ForeignKey("CM_RoomID")]
        [InverseProperty("CM_Lessons")]
        public virtual CM_Room CM_Room { get; set; }
        [ForeignKey("CM_TeacherID")]
        [InverseProperty("CM_Lessons")]
        public virtual CM_Teacher CM_Teacher { get; set; }
        [ForeignKey("CreatedBy")]
        [InverseProperty("CM_LessonCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("CM_LessonEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("CM_LessonRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey("WP_ClassID")]
        [InverseProperty("CM_Lessons")]
        public virtual WP_Class WP_Class { get; set; }
    }
}
