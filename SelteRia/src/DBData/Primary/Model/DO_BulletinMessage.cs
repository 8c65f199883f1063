/*
 * Maps a DO_BulletinMessage row: a heading and required content attached to one DO_Calendar, with
 * an Order value, OnNewPage and Active flags, and create, edit and recycle stamps that each point
 * to a User.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;




namespace SelteRia.DBData.Primary.Model
{
    [Table("DO_BulletinMessage")]
    public partial class DO_BulletinMessage
    {
        [Key]
        public int Id { get; set; }
        public int CalendarID { get; set; }
        [Required]
        [StringLength(255)]
        public string Heading { get; set; }
        /// <summary>
        /// Content has Required but no StringLength, so no length limit is set here. With default
        /// settings, validation rejects null, empty or whitespace-only text.
        /// </summary>
        [Required]
        public string Content { get; set; }
        public bool OnNewPage { get; set; }
        public bool Active { get; set; }
        public int Order { get; set; }
        [Column(TypeName = "datetime")]
        public System.DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public System.DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public System.DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// CalendarID is a non-nullable int, so every message must belong to an existing calendar.
        /// </summary>
        [ForeignKey(nameof(CalendarID))]
        [InverseProperty("DO_BulletinMessages")]
        public virtual DO_Calendar Calendar { get; set; }
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty(nameof(User.DO_BulletinMessageCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.DO_BulletinMessageEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.DO_BulletinMessageRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
    }
}
