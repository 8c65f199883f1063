/*
 * Entity Framework Core entity for one room listed on a DO_CalendarActivityDay, identified by a
 * code and an optional name. It is the parent of DO_RoomAvailability rows, which refer back
 * through CalendarActivityRoom.
 */
#nullable disable
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// This non-unique index on the day key supports loading all rooms of a day. It does not stop
    /// the same RoomCode appearing twice for one day.
    /// </summary>
    [Index(nameof(CalendarActivityDayID), Name = "IX_ActivityRoom_Day")]
    public class DO_CalendarActivityRoom
    {
        public DO_CalendarActivityRoom()
        {
            // Initialising the collection keeps DO_RoomAvailabilities non-null on new instances,
            // so availability rows can be added before the room is saved.
            DO_RoomAvailabilities = new HashSet<DO_RoomAvailability>();
        }

        [Key]
        public int Id { get; set; }
        public int CalendarActivityDayID { get; set; }
        [Required]
        [StringLength(255)]
        public string RoomCode { get; set; }
        /// <summary>
        /// RoomName has no Required, so with nullable checks off it maps to a nullable column,
        /// unlike RoomCode.
        /// </summary>
        [StringLength(255)]
        public string RoomName { get; set; }
        public int Order { get; set; }
        public bool Additional { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey(nameof(CalendarActivityDayID))]
        [InverseProperty("DO_CalendarActivityRooms")]
        public virtual DO_CalendarActivityDay CalendarActivityDay { get; set; }
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty("DO_CalendarActivityRoomCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty("DO_CalendarActivityRoomEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty("DO_CalendarActivityRoomRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [InverseProperty("CalendarActivityRoom")]
        public virtual ICollection<DO_RoomAvailability> DO_RoomAvailabilities { get; set; }
    }
}
