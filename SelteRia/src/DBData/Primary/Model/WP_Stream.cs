/*
 * Maps one WP_Stream row in a file: a named stream with minimum and maximum unit values,
 * instruction texts, an optional signature mode, a display order, a status flag and audit columns.
 * Receipts point at a stream through their optional WP_StreamID, and WP_StreamGroup rows attach
 * groups to it along with an Order value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("WP_Stream")]
    public partial class WP_Stream
    {
        /// <summary>
        /// Both collections start empty, so a new stream can take receipts and stream groups before
        /// it is saved.
        /// </summary>
        public WP_Stream()
        {
            WP_Receipts = new HashSet<WP_Receipt>();
            WP_StreamGroups = new HashSet<WP_StreamGroup>();
        }

        [Key]
        public long ID { get; set; }
        public int WP_FileID { get; set; }
        [StringLength(1000)]
        public string Name { get; set; }
        /// <summary>
        /// MinUnitValue and MaxUnitValue are required ints and are 0 on a new stream unless set.
        /// </summary>
        public int MinUnitValue { get; set; }
        public int MaxUnitValue { get; set; }
        /// <summary>
        /// Instructions and ReceiptInstructions have no StringLength, unlike Name, so by convention
        /// they map to unbounded text columns.
        /// </summary>
        public string Instructions { get; set; }
        public string ReceiptInstructions { get; set; }
        /// <summary>
        /// SignatureRequiredMode is nullable, so null stays distinct from every mode number.
        /// </summary>
        public int? SignatureRequiredMode { get; set; }
        public int Order { get; set; }
        public bool Status { get; set; }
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
        [InverseProperty(nameof(User.WP_StreamCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.WP_StreamEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.WP_StreamRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(WP_FileID))]
        [InverseProperty(nameof(WP_File.WP_Streams))]
        public virtual WP_File WP_File { get; set; }
        [InverseProperty(nameof(WP_Receipt.WP_Stream))]
        public virtual ICollection<WP_Receipt> WP_Receipts { get; set; }
        [InverseProperty(nameof(WP_StreamGroup.WP_Stream))]
        public virtual ICollection<WP_StreamGroup> WP_StreamGroups { get; set; }
    }
}
