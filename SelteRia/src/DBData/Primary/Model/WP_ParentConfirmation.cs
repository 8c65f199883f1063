/*
 * Maps one WP_ParentConfirmation row. It links a receipt to a contact Person and records a
 * response ID, a set time, an optional short approval value and a response time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("WP_ParentConfirmation")]
    public partial class WP_ParentConfirmation
    {
        /// <summary>
        /// WP_ReceiptID and ContactID both carry [Key] and form a composite key, so each receipt
        /// and contact pair can appear at most once.
        /// </summary>
        [Key]
        public long WP_ReceiptID { get; set; }
        [Key]
        public int ContactID { get; set; }
        /// <summary>
        /// ResponseID is a non-nullable Guid, so a new row holds Guid.Empty until a value is
        /// assigned.
        /// </summary>
        public Guid ResponseID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? SetOn { get; set; }
        public short? Approval { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? ResponseDate { get; set; }

        [ForeignKey(nameof(ContactID))]
        [InverseProperty("WP_ParentConfirmations")]
        public virtual Person Contact { get; set; }
        [ForeignKey(nameof(WP_ReceiptID))]
        [InverseProperty(nameof(WP_Receipt.WP_ParentConfirmations))]
        public virtual WP_Receipt WP_Receipt { get; set; }
    }
}
