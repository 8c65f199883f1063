using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// One lesson or yard duty of an archived timetable on a timetable day, flattened for the daily
    /// organiser: it is joined to calendar days by Archive_TDID and DayCode, and daily overlays
    /// point at it by ID.
    /// </summary>
    [Table("Archive_LessonDigest")]
    public class Archive_LessonDigest
    {
        [Key]
        public Guid ID { get; set; }
        public int? Archive_TDID { get; set; }
        [StringLength(255)]
        public string DayCode { get; set; }
        public int? TimeframeOrderNo { get; set; }
        /// <summary>
        /// The kind of timeframe: 2 is a lesson, 6 a composite or MRCG lesson.
        /// </summary>
        public int? TimeframeType { get; set; }
        [StringLength(255)]
        public string GroupRowID { get; set; }
        public int? ClassOrder { get; set; }
        [StringLength(255)]
        public string ClassCode { get; set; }
        [StringLength(255)]
        public string ClassName { get; set; }
        [StringLength(255)]
        public string TeacherCode { get; set; }
        [StringLength(255)]
        public string TeacherName { get; set; }
        [StringLength(255)]
        public string RoomCode { get; set; }
        [StringLength(255)]
        public string RoomName { get; set; }
        [StringLength(255)]
        public string YardDutyCode { get; set; }
        [StringLength(255)]
        public string YardDutySessionID { get; set; }
        public int? TimetableYear { get; set; }

        [InverseProperty("IDNavigation")]
        public virtual ICollection<DO_LessonDigestOverlay> DO_LessonDigestOverlays { get; set; } = new HashSet<DO_LessonDigestOverlay>();
    }
}
