/*
 * Maps one WP_Receipt row: a student's receipt within a file, optionally tied to a stream, with a
 * type code, override and confirmation flags, and audit columns. It is the parent of parent
 * confirmations and preferences, which reach it through their WP_ReceiptID keys. Indexes serve
 * lookups by student, by type, by file, and by file plus student.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("WP_Receipt")]
    [Index(nameof(WP_StudentID), Name = "IX_Receipt_Student")]
    [Index(nameof(Type), Name = "IX_Receipt_Type")]
    [Index(nameof(WP_FileID), Name = "IX_WP_Receipt_File")]
    [Index(nameof(WP_FileID), nameof(WP_StudentID), Name = "IX_WP_Receipt_Student")]
    public partial class WP_Receipt
    {
        /// <summary>
        /// The constructor starts both child collections as empty HashSets, so children can be
        /// added to a new receipt before it is saved or loaded.
        /// </summary>
        public WP_Receipt()
        {
            WP_ParentConfirmations = new HashSet<WP_ParentConfirmation>();
            WP_Preferences = new HashSet<WP_Preference>();
        }

        [Key]
        public long ID { get; set; }
        public int WP_FileID { get; set; }
        public long WP_StudentID { get; set; }
        /// <summary>
        /// WP_StreamID is nullable, so a receipt can exist without a stream; WP_Stream is then
        /// null.
        /// </summary>
        public long? WP_StreamID { get; set; }
        public int Type { get; set; }
        public bool IsManagerOverride { get; set; }
        /// <summary>
        /// StudentConfirmed has three states: null, false and true are stored as distinct values.
        /// AdminConfirmed is always either true or false.
        /// </summary>
        public bool? StudentConfirmed { get; set; }
        public bool AdminConfirmed { get; set; }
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
        [InverseProperty(nameof(User.WP_ReceiptCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.WP_ReceiptEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.WP_ReceiptRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(WP_FileID))]
        [InverseProperty(nameof(WP_File.WP_Receipts))]
        public virtual WP_File WP_File { get; set; }
        [ForeignKey(nameof(WP_StreamID))]
        [InverseProperty(nameof(WP_Stream.WP_Receipts))]
        public virtual WP_Stream WP_Stream { get; set; }
        [ForeignKey(nameof(WP_StudentID))]
        [InverseProperty(nameof(WP_Student.WP_Receipts))]
        public virtual WP_Student WP_Student { get; set; }
        [InverseProperty(nameof(WP_ParentConfirmation.WP_Receipt))]
        public virtual ICollection<WP_ParentConfirmation> WP_ParentConfirmations { get; set; }
        [InverseProperty(nameof(WP_Preference.WP_Receipt))]
        public virtual ICollection<WP_Preference> WP_Preferences { get; set; }
    }
}
