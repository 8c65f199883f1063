/*
 * Maps a TT_Room row, which brings one Room into a TT_File by its RoomID and carries audit columns
 * tied to User. It is the parent of course-room links, meeting instances and room unavailability
 * rows. A unique index on (TT_FileID, RoomID) lets each Room appear at most once per file, and a
 * separate non-unique index covers TT_FileID alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// RecycledOn is not part of the unique index. So adding Room 12 to file 5 a second time fails
    /// at the database even if the first row has a RecycledOn value.
    /// </summary>
    [Table("TT_Room")]
    [Index(nameof(TT_FileID), Name = "IX_TT_Room_File")]
    [Index(nameof(TT_FileID), nameof(RoomID), Name = "IX_TT_Room_FileTeacher", IsUnique = true)]
    public class TT_Room
    {
        /// <summary>
        /// The child collections start empty, so a new room can take links before it is saved.
        /// </summary>
        public TT_Room()
        {
            TT_CourseRooms = new HashSet<TT_CourseRoom>();
            TT_MeetingInstances = new HashSet<TT_MeetingInstance>();
            TT_RoomUnavailables = new HashSet<TT_RoomUnavailable>();
        }

        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        public int RoomID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty(nameof(User.TT_RoomCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.TT_RoomEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.TT_RoomRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        /// <summary>
        /// RoomID is an int foreign key to Room and is separate from this row's own long ID.
        /// TT_RoomUnavailable points at ID through TT_RoomID, not at RoomID.
        /// </summary>
        [ForeignKey(nameof(RoomID))]
        [InverseProperty("TT_Rooms")]
        public virtual Room Room { get; set; }
        [ForeignKey(nameof(TT_FileID))]
        [InverseProperty("TT_Rooms")]
        public virtual TT_File TT_File { get; set; }
        [InverseProperty(nameof(TT_CourseRoom.TT_Room))]
        public virtual ICollection<TT_CourseRoom> TT_CourseRooms { get; set; }
        [InverseProperty(nameof(TT_MeetingInstance.TT_Room))]
        public virtual ICollection<TT_MeetingInstance> TT_MeetingInstances { get; set; }
        [InverseProperty(nameof(TT_RoomUnavailable.TT_Room))]
        public virtual ICollection<TT_RoomUnavailable> TT_RoomUnavailables { get; set; }
    }
}
