/*
 * Records the cancellation of a lesson on a calendar, identified by date, timeframe number and
 * group row id, together with its reason and audit columns. Lesson digest overlay rows refer back
 * to it through their CancellationID.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// The unique index on CalendarID, Date, TimeframeOrderNo and GroupRowID allows each calendar
    /// at most one cancellation for a given date, timeframe and group row. For example, a second
    /// row for calendar 3, the same day, timeframe 2 and group row "A" is rejected.
    /// </summary>
    [Index("CalendarID", Name = "IX_DO_LessonCancellations_CalendarID")]
    [Index("CalendarID", "Date", "TimeframeOrderNo", "GroupRowID", Name = "IX_DO_LessonCancellations_CalendarIDDateTimeframeOrderNoGroupRowID")]
    [Index("CalendarID", "Date", "TimeframeOrderNo", "GroupRowID", Name = "IX_DO_LessonCancellations_TimeframeOrderNo", IsUnique = true)]
    [Index("CalendarActivityTimeframeID", Name = "IX_LessonCancellation_CalendarActivityDay")]
    public class DO_LessonCancellation
    {
        /// <summary>
        /// Starting with an empty set lets overlay rows be added to a new cancellation without a
        /// null check.
        /// </summary>
        public DO_LessonCancellation()
        {
            DO_LessonDigestOverlays = new HashSet<DO_LessonDigestOverlay>();
        }

        [Key]
        public int Id { get; set; }
        public int CalendarID { get; set; }
        [Column(TypeName = "date")]
        public DateTime Date { get; set; }
        public int TimeframeOrderNo { get; set; }
        /// <summary>
        /// GroupRowID is required and belongs to the unique index, so every row needs one, at most
        /// 255 characters long.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string GroupRowID { get; set; }
        /// <summary>
        /// CancellationReasonID is non-nullable, so every cancellation must name an existing
        /// reason; CalendarActivityTimeframeID is optional.
        /// </summary>
        public int CancellationReasonID { get; set; }
        public int? CalendarActivityTimeframeID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("CalendarID")]
        [InverseProperty("DO_LessonCancellations")]
        public virtual DO_Calendar Calendar { get; set; }
        [ForeignKey("CalendarActivityTimeframeID")]
        [InverseProperty("DO_LessonCancellations")]
        public virtual DO_CalendarActivityTimeframe CalendarActivityTimeframe { get; set; }
        [ForeignKey("CancellationReasonID")]
        [InverseProperty("DO_LessonCancellations")]
        public virtual DO_CancellationReason CancellationReason { get; set; }
        [ForeignKey("CreatedBy")]
        [InverseProperty("DO_LessonCancellationCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("DO_LessonCancellationEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("DO_LessonCancellationRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [InverseProperty("Cancellation")]
        public virtual ICollection<DO_LessonDigestOverlay> DO_LessonDigestOverlays { get; set; }
    }
}
