/*
 * Entity Framework Core entity for one dated day of a DO_Calendar. It holds a day code and order
 * number, the start and end of the day's cycle, and up to nine earlier dates. Unlike the activity
 * entities, it has no audit user columns and no child collections.
 */
#nullable disable
using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// Two indexes cover CalendarID alone and Date alone. Ten composite indexes each pair
    /// CalendarID with one date column, so a query filtering on a calendar plus Date or any of
    /// PreviousDate1 to PreviousDate9 has a matching index.
    /// </summary>
    [Index(nameof(CalendarID), Name = "IX_CalendarDays_CalendarID")]
    [Index(nameof(CalendarID), nameof(Date), Name = "IX_DO_CalendarDays_CalendarID")]
    [Index(nameof(CalendarID), nameof(PreviousDate1), Name = "IX_DO_CalendarDays_CalendarID_Previous1")]
    [Index(nameof(CalendarID), nameof(PreviousDate2), Name = "IX_DO_CalendarDays_CalendarID_Previous2")]
    [Index(nameof(CalendarID), nameof(PreviousDate3), Name = "IX_DO_CalendarDays_CalendarID_Previous3")]
    [Index(nameof(CalendarID), nameof(PreviousDate4), Name = "IX_DO_CalendarDays_CalendarID_Previous4")]
    [Index(nameof(CalendarID), nameof(PreviousDate5), Name = "IX_DO_CalendarDays_CalendarID_Previous5")]
    [Index(nameof(CalendarID), nameof(PreviousDate6), Name = "IX_DO_CalendarDays_CalendarID_Previous6")]
    [Index(nameof(CalendarID), nameof(PreviousDate7), Name = "IX_DO_CalendarDays_CalendarID_Previous7")]
    [Index(nameof(CalendarID), nameof(PreviousDate8), Name = "IX_DO_CalendarDays_CalendarID_Previous8")]
    [Index(nameof(CalendarID), nameof(PreviousDate9), Name = "IX_DO_CalendarDays_CalendarID_Previous9")]
    [Index(nameof(Date), Name = "IX_Days_Date")]
    public class DO_CalendarDay
    {
        [Key]
        public int Id { get; set; }
        public int CalendarID { get; set; }
        /// <summary>
        /// Archive_TDID is a non-nullable int with no foreign key attribute, so it is stored as
        /// given, and as zero if never set.
        /// </summary>
        public int Archive_TDID { get; set; }
        [Column(TypeName = "date")]
        public DateTime Date { get; set; }
        /// <summary>
        /// The nine previous dates are independent nullable columns. Nothing here orders them or
        /// requires PreviousDate2 to be set only when PreviousDate1 is.
        /// </summary>
        [Column(TypeName = "date")]
        public DateTime? PreviousDate1 { get; set; }
        [Column(TypeName = "date")]
        public DateTime? PreviousDate2 { get; set; }
        [Column(TypeName = "date")]
        public DateTime? PreviousDate3 { get; set; }
        [Column(TypeName = "date")]
        public DateTime? PreviousDate4 { get; set; }
        [Column(TypeName = "date")]
        public DateTime? PreviousDate5 { get; set; }
        [Column(TypeName = "date")]
        public DateTime? PreviousDate6 { get; set; }
        [Column(TypeName = "date")]
        public DateTime? PreviousDate7 { get; set; }
        [Column(TypeName = "date")]
        public DateTime? PreviousDate8 { get; set; }
        [Column(TypeName = "date")]
        public DateTime? PreviousDate9 { get; set; }
        /// <summary>
        /// CycleStart and CycleEnd are required dates. Nothing here checks that CycleStart comes
        /// first or that Date falls between them.
        /// </summary>
        [Column(TypeName = "date")]
        public DateTime CycleStart { get; set; }
        [Column(TypeName = "date")]
        public DateTime CycleEnd { get; set; }
        public int DayOrderNo { get; set; }
        /// <summary>
        /// DayCode is capped at 20 characters, shorter than the 255 allowed for
        /// DO_CalendarActivityDay.TimetableDayCode. A 30-character code that fits there fails
        /// validation here.
        /// </summary>
        [Required]
        [StringLength(20)]
        public string DayCode { get; set; }

        [ForeignKey(nameof(CalendarID))]
        [InverseProperty("DO_CalendarDays")]
        public virtual DO_Calendar Calendar { get; set; }
    }
}
