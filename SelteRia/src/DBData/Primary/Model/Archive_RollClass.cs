/*
 * Describes one archived roll class within an Archive_TD, optionally tied to a year level. Its
 * collections hold the class groups and timetable rows that point back to it through their
 * RollClass navigation.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    public class Archive_RollClass
    {
        public Archive_RollClass()
        {
            // Both collections start empty rather than null so children can be attached before
            // saving.
            Archive_ClassGroups = new HashSet<Archive_ClassGroup>();
            Archive_Timetables = new HashSet<Archive_Timetable>();
        }

        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        /// <summary>
        /// Nullable, so a roll class can exist without a year level; YearLevel is then null and the
        /// relationship is optional.
        /// </summary>
        public int? YearLevelID { get; set; }
        [Required]
        [StringLength(255)]
        public string Code { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        public int Order { get; set; }
        public Guid? RollClassKey { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_RollClasses")]
        public virtual Archive_TD Archive_TD { get; set; }
        [ForeignKey("YearLevelID")]
        [InverseProperty("Archive_RollClasses")]
        public virtual Archive_YearLevel YearLevel { get; set; }
        [InverseProperty("RollClass")]
        public virtual ICollection<Archive_ClassGroup> Archive_ClassGroups { get; set; }
        [InverseProperty("RollClass")]
        public virtual ICollection<Archive_Timetable> Archive_Timetables { get; set; }
    }
}
