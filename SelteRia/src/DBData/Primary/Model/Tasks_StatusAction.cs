/*
 * Maps the Tasks_StatusAction table. Each row belongs to one Tasks_Task through TaskID, holds a
 * single boolean Status, and carries created, edited and recycled stamps whose user ids resolve to
 * User navigations.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Tasks_StatusAction")]
    [Index("RecycledBy", Name = "IX_Tasks_StatusAction_RecycledBy")]
    public class Tasks_StatusAction
    {
        [Key]
        public int ID { get; set; }
        public int TaskID { get; set; }
        public bool Status { get; set; }
        /// <summary>
        /// Stored with the datetime column type rather than the provider's default date-time type,
        /// as are the other stamps in this class.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        /// <summary>
        /// This is the only nullable user id, so its navigation is optional. CreatedBy and EditedBy
        /// are non-nullable ints and so form required relationships.
        /// </summary>
        public int? RecycledBy { get; set; }

        [ForeignKey("CreatedBy")]
        [InverseProperty("Tasks_StatusActionCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [ForeignKey("EditedBy")]
        [InverseProperty("Tasks_StatusActionEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        [ForeignKey("RecycledBy")]
        [InverseProperty("Tasks_StatusActionRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        [ForeignKey("TaskID")]
        [InverseProperty("Tasks_StatusActions")]
        public virtual Tasks_Task Task { get; set; } = null!;
    }
}
