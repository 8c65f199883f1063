/*
 * Maps one version of a client system: a short version string, a Default flag, three required
 * application paths and audit columns. It links to its ClientSystem and to three audit Users, and
 * ClientSystem lists these rows in ClientSystemVersions.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("ClientSystemVersion")]
    public partial class ClientSystemVersion
    {
        [Key]
        public int ID { get; set; }
        public int ClientSystemID { get; set; }
        /// <summary>
        /// At most ten characters: 10.20.300 fits at nine, but 1.2.3-beta1 at eleven is rejected.
        /// </summary>
        [Required]
        [StringLength(10)]
        public string Version { get; set; } = null!;
        /// <summary>
        /// Nothing in this class or its attributes limits Default to one version per client system,
        /// and no unique index is declared.
        /// </summary>
        public bool Default { get; set; }
        [Required]
        [StringLength(1000)]
        public string ApplicationPath { get; set; } = null!;
        [Required]
        [StringLength(2000)]
        public string ApplicationLoginPath { get; set; } = null!;
        [Required]
        [StringLength(2000)]
        public string ApplicationResponsePath { get; set; } = null!;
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
        /// Required navigation. The null! initialiser is only for the compiler, and the property
        /// holds a value only after EF loads it or a caller sets it.
        /// </summary>
        [ForeignKey("ClientSystemID")]
        [InverseProperty("ClientSystemVersions")]
        public virtual ClientSystem ClientSystem { get; set; } = null!;
        [ForeignKey("CreatedBy")]
        [InverseProperty("ClientSystemVersionCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [ForeignKey("EditedBy")]
        [InverseProperty("ClientSystemVersionEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        [ForeignKey("RecycledBy")]
        [InverseProperty("ClientSystemVersionRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
    }
}
