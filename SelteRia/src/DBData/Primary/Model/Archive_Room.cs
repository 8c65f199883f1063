/*
 * Describes one archived room owned by an Archive_TD. The courses, unavailability rows, timetable
 * rows and DO_RoomExtension rows that refer to it are gathered as collections, each paired by
 * InverseProperty with that entity's Room navigation.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Index("Archive_TDID", Name = "IX_Archive_Rooms_Archive_TDID")]
    public class Archive_Room
    {
        public Archive_Room()
        {
            Archive_Courses = new HashSet<Archive_Course>();
            Archive_RoomUnavailables = new HashSet<Archive_RoomUnavailable>();
            Archive_Timetables = new HashSet<Archive_Timetable>();
            // All four collections start empty so rooms built in code can take children before
            // being saved.
            DO_RoomExtensions = new HashSet<DO_RoomExtension>();
        }

        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        [Required]
        [StringLength(255)]
        public string Code { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        /// <summary>
        /// Required but without StringLength, so Notes has no length cap in the model, unlike the
        /// 255-character Code and Name.
        /// </summary>
        [Required]
        public string Notes { get; set; }
        /// <summary>
        /// Plain integers with no range checks in the model.
        /// </summary>
        public int SiteNo { get; set; }
        public int Seats { get; set; }
        public int Order { get; set; }
        public Guid? RoomKey { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_Rooms")]
        public virtual Archive_TD Archive_TD { get; set; }
        [InverseProperty("Room")]
        public virtual ICollection<Archive_Course> Archive_Courses { get; set; }
        [InverseProperty("Room")]
        public virtual ICollection<Archive_RoomUnavailable> Archive_RoomUnavailables { get; set; }
        [InverseProperty("Room")]
        public virtual ICollection<Archive_Timetable> Archive_Timetables { get; set; }
        [InverseProperty("Room")]
        public virtual ICollection<DO_RoomExtension> DO_RoomExtensions { get; set; }
    }
}
