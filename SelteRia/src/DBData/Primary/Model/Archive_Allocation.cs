using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// A class group placed in a period of an archived timetable.
    /// </summary>
    [Index("Archive_TDID", Name = "IX_Archive_Allocations_Archive_TDID")]
    public class Archive_Allocation
    {
        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        public int PeriodID { get; set; }
        public int ClassGroupID { get; set; }
        public bool Manual { get; set; }
        public int Order { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_Allocations")]
        public virtual Archive_TD Archive_TD { get; set; }
        [ForeignKey("PeriodID")]
        [InverseProperty("Archive_Allocations")]
        public virtual Archive_Period Period { get; set; }
        [ForeignKey("ClassGroupID")]
        [InverseProperty("Archive_Allocations")]
        public virtual Archive_ClassGroup ClassGroup { get; set; }

        /// <summary>
        /// The key the imported file gives the row, matched on re-import.
        /// </summary>
        public Guid? Key { get; set; }
    }
}
