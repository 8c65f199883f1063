using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// A faculty group of an archived timetable.
    /// </summary>
    [Index("Archive_TDID", Name = "IX_Archive_FacultyGroups_Archive_TDID")]
    public class Archive_FacultyGroup
    {
        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        [Required]
        [StringLength(255)]
        public string Code { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        public int Order { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_FacultyGroups")]
        public virtual Archive_TD Archive_TD { get; set; }
        [InverseProperty("FacultyGroup")]
        public virtual ICollection<Archive_Faculty> Archive_Faculties { get; set; } = new HashSet<Archive_Faculty>();

        /// <summary>
        /// The key the imported file gives the row, matched on re-import.
        /// </summary>
        public Guid? Key { get; set; }
    }
}
