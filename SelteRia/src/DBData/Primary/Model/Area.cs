/*
 * Maps an Area row for one school, with a code, name, notes, site and number, plus audit columns
 * for who created, edited and recycled it. Three User navigations resolve those audit IDs. School,
 * SchoolAreas and the optional RoomInfo link the area to the rest of the model. Under
 * Newtonsoft.Json the archive flag, the key and every navigation except RoomInfo carry JsonIgnore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Area")]
    [Index("RecycledBy", Name = "IX_Area_RecycledBy")]
    public partial class Area
    {
        public Area()
        {
            SchoolAreas = new HashSet<SchoolArea>();
        }

        [Key]
        public int ID { get; set; }
        public int SchoolID { get; set; }
        [Required]
        [StringLength(40)]
        public string Code { get; set; } = null!;
        [Required]
        [StringLength(60)]
        public string Name { get; set; } = null!;
        [StringLength(80)]
        public string? Notes { get; set; }
        public int Site { get; set; }
        public int Number { get; set; }
        /// <summary>
        /// SQL Server datetime columns keep about 3 ms precision and cannot hold dates before 1753,
        /// so saving DateTime.MinValue fails.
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
        /// Nullable partner of RecycledOn. Of the audit user IDs, only RecycledBy has an index,
        /// IX_Area_RecycledBy.
        /// </summary>
        public int? RecycledBy { get; set; }
        [JsonIgnore]
        public bool IsArchived { get; set; }
        [JsonIgnore]
        public Guid? Key { get; set; }

        /// <summary>
        /// The null! initialiser only quiets nullable warnings. The property stays null until EF
        /// sets it, for example when a query includes it.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("CreatedBy")]
        [InverseProperty("AreaCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [JsonIgnore]
        [ForeignKey("EditedBy")]
        [InverseProperty("AreaEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        [JsonIgnore]
        [ForeignKey("RecycledBy")]
        [InverseProperty("AreaRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        [JsonIgnore]
        [ForeignKey("SchoolID")]
        [InverseProperty("Areas")]
        public virtual School School { get; set; } = null!;
        [JsonIgnore]
        [InverseProperty("Area")]
        public virtual ICollection<SchoolArea> SchoolAreas { get; set; }
        [InverseProperty("Area")]
        public virtual RoomInfo? RoomInfo { get; set; }
    }
}
