/*
 * Maps one database row that records an edit to a single day of a calendar. It carries the order
 * number and type of the edit and the created, edited and recycled audit columns. Entity Framework
 * Core reads the attributes to build the table, its indexes and four foreign keys: one to the
 * calendar and three to users.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// The unique index allows at most one row per calendar, date and type. For example, calendar 5
    /// on a given date may hold a Type 1 row and a Type 2 row, but a second Type 1 row for that day
    /// is rejected by the database.
    /// </summary>
    [Index("CalendarID", Name = "IX_DO_CalendarDayEdits_CalendarID")]
    [Index("CalendarID", "Date", "Type", Name = "IX_DO_CalendarDayEdits_Date_Type", IsUnique = true)]
    [Index("Type", Name = "IX_DO_CalendarDayEdits_Type")]
    public class DO_CalendarDayEdit
    {
        [Key]
        public int Id { get; set; }
        public int CalendarID { get; set; }
        /// <summary>
        /// The "date" column type keeps only the day, so any time part set on Date is not saved.
        /// </summary>
        [Column(TypeName = "date")]
        public DateTime Date { get; set; }
        public int DayOrderNo { get; set; }
        public int Type { get; set; }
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
        [InverseProperty("DO_CalendarDayEdits")]
        public virtual DO_Calendar Calendar { get; set; }
        [ForeignKey("CreatedBy")]
        [InverseProperty("DO_CalendarDayEditCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("DO_CalendarDayEditEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("DO_CalendarDayEditRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
    }
}
