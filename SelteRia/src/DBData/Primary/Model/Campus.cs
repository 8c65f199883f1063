/*
 * Maps a Campus that belongs to a school and an address, with a name, an optional logo string and
 * created, edited and recycled audit columns. Terms starts as an empty set of TermDates. The other
 * child collections are nullable and stay null until EF loads them or a caller assigns them. With
 * Newtonsoft.Json, ID, Name, Logo, the audit values, Address and Terms are written because they
 * lack JsonIgnore. The foreign keys, School, the audit users and the remaining collections are
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Campus")]
    public partial class Campus
    {
        public Campus()
        {
            Terms = new HashSet<TermDates>();
        }

        [Key]
        public int ID { get; set; }
        /// <summary>
        /// The ID is hidden from JSON, but the Address navigation below is not, so a loaded address
        /// is still written out.
        /// </summary>
        [JsonIgnore]
        public int AddressID { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; } = null!;
        public string? Logo { get; set; }
        [JsonIgnore]
        public int SchoolID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [JsonIgnore]
        [ForeignKey("SchoolID")]
        [InverseProperty("Campuses")]
        public virtual School School { get; set; } = null!;
        [JsonIgnore]
        [ForeignKey("CreatedBy")]
        [InverseProperty("CampusCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [JsonIgnore]
        [ForeignKey("EditedBy")]
        [InverseProperty("CampusEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        [JsonIgnore]
        [ForeignKey("RecycledBy")]
        [InverseProperty("CampusRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        /// <summary>
        /// Declared without InverseProperty, so this class names no back-reference on Address.
        /// </summary>
        [ForeignKey("AddressID")]
        public virtual Address Address { get; set; } = null!;
        [InverseProperty("Campus")]
        public virtual ICollection<TermDates> Terms { get; set; }
        [JsonIgnore]
        [InverseProperty("Campus")]
        public virtual ICollection<SO_File>? StudentOptions { get; set; }
        [JsonIgnore]
        [InverseProperty("Campus")]
        public virtual ICollection<DO_Calendar>? Organisers { get; set; }
        [JsonIgnore]
        [InverseProperty("Campus")]
        public virtual ICollection<ArchiveGroup>? ArchivGroups { get; set; }
        [JsonIgnore]
        [InverseProperty("Campus")]
        public virtual ICollection<LISSConsumption>? LISSConsumptions { get; set; }
        [JsonIgnore]
        [InverseProperty("Campus")]
        public virtual ICollection<SIFConsumption>? SIFConsumptions { get; set; }
    }
}
