/*
 * Stores a maintenance notice: the Message text, two date ranges (StartDate to EndDate and
 * DownStartDate to DownEndDate) and a DisableAccess flag. Nothing here checks that a start comes
 * before its end. Three foreign keys point at User for who created, last edited and recycled the
 * row, and an index on RecycledBy serves lookups by that column.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Index(nameof(RecycledBy), Name = "IX_MaintenanceMessages_RecycledBy")]
    public class MaintenanceMessage
    {
        [Key]
        public int ID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime StartDate { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EndDate { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime DownStartDate { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime DownEndDate { get; set; }
        [Required]
        [StringLength(500)]
        public string Message { get; set; } = null!;
        public bool DisableAccess { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// InverseProperty names the matching collection on User. User has three relations to this
        /// type, and without these names EF Core could not tell which collection belongs to which
        /// key.
        /// </summary>
        [ForeignKey("CreatedBy")]
        [InverseProperty("MaintenanceMessageCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [ForeignKey("EditedBy")]
        [InverseProperty("MaintenanceMessageEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        /// <summary>
        /// This navigation is optional because RecycledBy is nullable, so a row with no recycler
        /// has no related User.
        /// </summary>
        [ForeignKey("RecycledBy")]
        [InverseProperty("MaintenanceMessageRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
    }
}
