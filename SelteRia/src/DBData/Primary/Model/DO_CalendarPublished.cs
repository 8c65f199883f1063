/*
 * Links a school to a calendar as a row holding the two ids, with navigations to both.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// This index is unique on SchoolID alone, so a school can appear in at most one row and point
    /// to only one calendar at a time.
    /// </summary>
    [Table("DO_CalendarPublished")]
    [Index("SchoolID", Name = "UQ__DO_Calen__3DA4677A01EF92E5", IsUnique = true)]
    public class DO_CalendarPublished
    {
        [Key]
        public int SchoolID { get; set; }
        [Key]
        public int CalendarID { get; set; }

        [ForeignKey("CalendarID")]
        [InverseProperty("DO_CalendarPublisheds")]
        public virtual DO_Calendar Calendar { get; set; }
        [ForeignKey("SchoolID")]
        [InverseProperty("DO_CalendarPublished")]
        public virtual School School { get; set; }
    }
}
