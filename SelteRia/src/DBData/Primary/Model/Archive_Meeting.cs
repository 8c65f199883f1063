/*
 * Maps one meeting of an archived timetable for Entity Framework Core, with a code, a name, a
 * decimal load and an order. Its allocations, teachers and unavailabilities refer back through
 * their Meeting navigation.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// A meeting of an archived timetable.
    /// </summary>
    [Index("Archive_TDID", Name = "IX_Archive_Meetings_Archive_TDID")]
    public class Archive_Meeting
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
        /// <summary>
        /// Two decimal places, as for the other archived loads.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
        public decimal Load { get; set; }
        public int Order { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_Meetings")]
        public virtual Archive_TD Archive_TD { get; set; }
        /// <summary>
        /// The three collections start as empty sets, so children can be added to a newly built
        /// meeting without a null check.
        /// </summary>
        [InverseProperty("Meeting")]
        public virtual ICollection<Archive_MeetingAllocation> Archive_MeetingAllocations { get; set; } = new HashSet<Archive_MeetingAllocation>();
        [InverseProperty("Meeting")]
        public virtual ICollection<Archive_MeetingTeacher> Archive_MeetingTeachers { get; set; } = new HashSet<Archive_MeetingTeacher>();
        [InverseProperty("Meeting")]
        public virtual ICollection<Archive_MeetingUnavailable> Archive_MeetingUnavailables { get; set; } = new HashSet<Archive_MeetingUnavailable>();

        /// <summary>
        /// The key the imported file gives the row, matched on re-import.
        /// </summary>
        public Guid? Key { get; set; }
    }
}
