/*
 * Maps a client system for a school: a name, a description, identification and authentication
 * tokens and six read and write permission values. It also holds application, login and response
 * paths, an optional certificate with fingerprint and expiry, a logo, a sort order, a live flag
 * and audit columns. The constructor seeds all eight child collections with empty HashSets, so
 * children can be added before any load. Each child points back through a ClientSystem navigation
 * except UserSystemAccess, which uses System.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("ClientSystem")]
    [Index("RecycledBy", Name = "IX_ClientSystem_RecycledBy")]
    public partial class ClientSystem
    {
        public ClientSystem()
        {
            ClientSystemVersions = new HashSet<ClientSystemVersion>();
            EmailTemplates = new HashSet<EmailTemplate>();
            ProductSubscriptions = new HashSet<ProductSubscription>();
            RateLimitings = new HashSet<RateLimiting>();
            RegisteredApplications = new HashSet<RegisteredApplication>();
            UserRole_Apps = new HashSet<UserRole_App>();
            UserSessions = new HashSet<UserSession>();
            UserSystemAccesses = new HashSet<UserSystemAccess>();
        }

        /// <summary>
        /// DatabaseGeneratedOption.None means the database does not assign this key. Callers must
        /// set ID before insert, and adding two systems with ID 5 fails on the second with a key
        /// conflict.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ID { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; } = null!;
        [Required]
        [StringLength(500)]
        public string Description { get; set; } = null!;
        public Guid IdentificationToken { get; set; }
        public Guid AuthenticationToken { get; set; }
        /// <summary>
        /// Six independent 64-bit columns, split by read or write and by single, multi or admin
        /// scope; nothing in this class ties them together.
        /// </summary>
        public long ReadSinglePermissions { get; set; }
        public long ReadMultiPermissions { get; set; }
        public long ReadAdminPermissions { get; set; }
        public long WriteSinglePermissions { get; set; }
        public long WriteMultiPermissions { get; set; }
        public long WriteAdminPermissions { get; set; }
        public int SchoolID { get; set; }
        /// <summary>
        /// These nullable path columns have the same lengths as the required ones on
        /// ClientSystemVersion: 1000 for the application path and 2000 for the login and response
        /// paths.
        /// </summary>
        [StringLength(1000)]
        public string? ApplicationPath { get; set; }
        [StringLength(2000)]
        public string? ApplicationLoginPath { get; set; }
        [StringLength(2000)]
        public string? ApplicationResponsePath { get; set; }
        public bool EnforceStrictPaths { get; set; }
        public string? Certificate { get; set; }
        [StringLength(200)]
        public string? CertificateFingerprint { get; set; }
        /// <summary>
        /// Unlike the audit dates, CertificateExpiry has no datetime column type, so EF Core maps
        /// it to its SQL Server default, datetime2.
        /// </summary>
        public DateTime? CertificateExpiry { get; set; }
        /// <summary>
        /// Raw bytes stored inline in the row; with no length limit the column is unbounded binary.
        /// </summary>
        public byte[]? LogoFile { get; set; }
        public int Order { get; set; }
        public bool Live { get; set; }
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
        [InverseProperty("ClientSystemCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [ForeignKey("EditedBy")]
        [InverseProperty("ClientSystemEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        [ForeignKey("RecycledBy")]
        [InverseProperty("ClientSystemRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        [InverseProperty("ClientSystem")]
        public virtual ICollection<ClientSystemVersion> ClientSystemVersions { get; set; }
        [InverseProperty("ClientSystem")]
        public virtual ICollection<EmailTemplate> EmailTemplates { get; set; }
        [InverseProperty("ClientSystem")]
        public virtual ICollection<ProductSubscription> ProductSubscriptions { get; set; }

        [InverseProperty("ClientSystem")]
        public virtual ICollection<RateLimiting> RateLimitings { get; set; }
        [InverseProperty("ClientSystem")]
        public virtual ICollection<RegisteredApplication> RegisteredApplications { get; set; }
        [InverseProperty("ClientSystem")]
        public virtual ICollection<UserRole_App> UserRole_Apps { get; set; }
        [InverseProperty("ClientSystem")]
        public virtual ICollection<UserSession> UserSessions { get; set; }
        /// <summary>
        /// The inverse navigation on UserSystemAccess is named System, not ClientSystem. Renaming
        /// either side means updating this string to match.
        /// </summary>
        [InverseProperty("System")]
        public virtual ICollection<UserSystemAccess> UserSystemAccesses { get; set; }


    }
}
