/*
 * Maps the ProductSubscription table. A row ties a School and a ClientSystem to a licence with an
 * expiry date, optional licence details and credentials, and an optional owning Person. Each row
 * also carries created, edited and recycled stamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("ProductSubscription")]
    [Index("RecycledBy", Name = "IX_ProductSubscription_RecycledBy")]
    public partial class ProductSubscription
    {
        [Key]
        public int ID { get; set; }
        public int SchoolID { get; set; }
        public int ClientSystemID { get; set; }
        /// <summary>
        /// This column is non-nullable, so every subscription row must hold an expiry date, stored
        /// as SQL datetime.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime ExpiryDate { get; set; }
        /// <summary>
        /// StringLength caps each text column at the length given, for example 100 characters for
        /// Username or 200 for LicenceName.
        /// </summary>
        [StringLength(100)]
        public string? LicenceCode { get; set; }
        [StringLength(200)]
        public string? LicenceName { get; set; }
        public int? LicenceCount { get; set; }
        [StringLength(100)]
        public string? Username { get; set; }
        [StringLength(100)]
        public string? Password { get; set; }
        [StringLength(100)]
        public string? Version { get; set; }
        /// <summary>
        /// An optional foreign key to Person, reached through the Owner navigation; when OwnerID is
        /// null, Owner is also null.
        /// </summary>
        public int? OwnerID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("ClientSystemID")]
        [InverseProperty("ProductSubscriptions")]
        public virtual ClientSystem ClientSystem { get; set; } = null!;
        [ForeignKey("OwnerID")]
        [InverseProperty("ProductSubscriptions")]
        public virtual Person? Owner { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("ProductSubscriptions")]
        public virtual User? RecycledByNavigation { get; set; }
        [ForeignKey("SchoolID")]
        [InverseProperty("ProductSubscriptions")]
        public virtual School School { get; set; } = null!;
    }
}
