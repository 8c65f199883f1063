/*
 * Maps a row of TT_Meeting: a coded, named meeting in one timetable file with a decimal load. It
 * fans out to TT_MeetingInstance, TT_MeetingTeacher and TT_MeetingUnavailable rows, each of which
 * holds this meeting's long ID in TT_MeetingID. Unlike TT_File and TT_Line, it keeps only the
 * recycled audit columns, so it has a single User navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_Meeting")]
    [Index(nameof(RecycledBy), Name = "IX_TT_Meeting_RecycledBy")]
    public class TT_Meeting
    {
        public TT_Meeting()
        {
            TT_MeetingInstances = new HashSet<TT_MeetingInstance>();
            TT_MeetingTeachers = new HashSet<TT_MeetingTeacher>();
            TT_MeetingUnavailables = new HashSet<TT_MeetingUnavailable>();
        }

        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        [Required]
        [StringLength(50)]
        public string Code { get; set; }
        [Required]
        [StringLength(200)]
        public string Name { get; set; }
        /// <summary>
        /// Stored as decimal(18, 2), so only two fractional digits are kept; a load of 1.5 is
        /// stored as 1.50.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
        public decimal Load { get; set; }
        public Guid? Key { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// With only one User relationship in this class, its inverse is the User collection named
        /// TT_Meetings.
        /// </summary>
        [ForeignKey("RecycledBy")]
        [InverseProperty("TT_Meetings")]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey("TT_FileID")]
        [InverseProperty("TT_Meetings")]
        public virtual TT_File TT_File { get; set; }
        [InverseProperty("TT_Meeting")]
        public virtual ICollection<TT_MeetingInstance> TT_MeetingInstances { get; set; }
        [InverseProperty("TT_Meeting")]
        public virtual ICollection<TT_MeetingTeacher> TT_MeetingTeachers { get; set; }
        [InverseProperty("TT_Meeting")]
        public virtual ICollection<TT_MeetingUnavailable> TT_MeetingUnavailables { get; set; }
    }
}
