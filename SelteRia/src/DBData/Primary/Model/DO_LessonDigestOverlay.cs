/*
 * Adds per-calendar, per-date details on top of an archived lesson digest row. The details are the
 * timeframe, teacher code, group row and load, plus optional links to a cancellation and to a
 * teacher absence. Unlike most models here, it has no audit columns.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("DO_LessonDigestOverlay")]
    [Index("ID", "Date", Name = "IX_DO_LessonDigestOverlay_CalendarID")]
    [Index("CalendarID", "Date", Name = "IX_DO_LessonDigestOverlay_CalendarID_Date")]
    [Index("Date", Name = "IX_DO_LessonDigestOverlay_Date")]
    [Index("CalendarID", Name = "IX_LessonDigestOverlay_Absences")]
    [Index("Date", "TeacherCode", Name = "IX_LessonDigestOverlay_DateTeacher")]
    public class DO_LessonDigestOverlay
    {
        /// <summary>
        /// ID is both marked as a key and used as the foreign key to Archive_LessonDigest, so every
        /// overlay row must refer to an existing archive row.
        /// </summary>
        [Key]
        public Guid ID { get; set; }
        [Key]
        public int CalendarID { get; set; }
        /// <summary>
        /// Date uses "datetime" here rather than "date", so the time of day is kept.
        /// </summary>
        [Key]
        [Column(TypeName = "datetime")]
        public DateTime Date { get; set; }
        public int? TimeframeOrderNo { get; set; }
        [StringLength(255)]
        public string TeacherCode { get; set; }
        [StringLength(255)]
        public string GroupRowID { get; set; }
        public int? CancellationID { get; set; }
        public int? AbsenceID { get; set; }
        /// <summary>
        /// AbsencesCounted is a nullable bool, so it has three states: true, false and not set.
        /// </summary>
        public bool? AbsencesCounted { get; set; }
        /// <summary>
        /// Load holds up to 16 digits before the point and 2 after.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
        public decimal? Load { get; set; }

        [ForeignKey("ID")]
        [InverseProperty("DO_LessonDigestOverlays")]
        public virtual Archive_LessonDigest IDNavigation { get; set; }
        [ForeignKey("AbsenceID")]
        [InverseProperty("DO_LessonDigestOverlays")]
        public virtual DO_TeacherAbsence Absence { get; set; }
        [ForeignKey("CancellationID")]
        [InverseProperty("DO_LessonDigestOverlays")]
        public virtual DO_LessonCancellation Cancellation { get; set; }
        [ForeignKey("CancellationID")]
        [InverseProperty("DO_LessonDigestOverlays")]
        public virtual DO_YardDutyCancellation YardDutyCancellation { get; set; }
    }
}
