/*
 * Maps a row of TT_MeetingInstance, which places one TT_Meeting in one TT_Period of a timetable
 * file and may assign it a TT_Room. Each foreign key pairs with a navigation and with an inverse
 * collection on the referenced entity. The same row therefore appears in both
 * TT_File.TT_MeetingInstances and TT_Meeting.TT_MeetingInstances.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// Key gets a unique index. With the SQL Server provider, EF Core filters a unique index on a
    /// nullable column to non-null values, so many instances may leave Key null but no two may
    /// share the same GUID.
    /// </summary>
    [Table("TT_MeetingInstance")]
    [Index(nameof(Key), Name = "IX_TT_MeetingInstance_Key", IsUnique = true)]
    [Index(nameof(RecycledBy), Name = "IX_TT_MeetingInstance_RecycledBy")]
    public class TT_MeetingInstance
    {
        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        public long TT_MeetingID { get; set; }
        public long TT_PeriodID { get; set; }
        /// <summary>
        /// Nullable, so an instance may have no room; TT_Room below is then null.
        /// </summary>
        public long? TT_RoomID { get; set; }
        public Guid? Key { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("CreatedBy")]
        [InverseProperty("TT_MeetingInstanceCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("TT_MeetingInstanceEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("TT_MeetingInstanceRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey("TT_FileID")]
        [InverseProperty("TT_MeetingInstances")]
        public virtual TT_File TT_File { get; set; }
        [ForeignKey("TT_MeetingID")]
        [InverseProperty("TT_MeetingInstances")]
        public virtual TT_Meeting TT_Meeting { get; set; }
        [ForeignKey("TT_PeriodID")]
        [InverseProperty("TT_MeetingInstances")]
        public virtual TT_Period TT_Period { get; set; }
        [ForeignKey("TT_RoomID")]
        [InverseProperty("TT_MeetingInstances")]
        public virtual TT_Room TT_Room { get; set; }
    }
}
