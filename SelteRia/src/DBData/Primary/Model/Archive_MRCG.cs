/*
 * Maps one archived MRCG row owned by an Archive_TD and, through Archive_MRCGClassGroup join rows,
 * tied to any number of class groups. Reaching a class group takes two hops: first the join row,
 * then its ClassGroup.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Index("Archive_TDID", Name = "IX_Archive_MRCGs_ArchiveID")]
    public class Archive_MRCG
    {
        public Archive_MRCG()
        {
            // Starts empty rather than null, so join rows can be added before the entity is saved.
            Archive_MRCGClassGroups = new HashSet<Archive_MRCGClassGroup>();
        }

        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        [Required]
        [StringLength(255)]
        public string Code { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        [Required]
        [StringLength(255)]
        public string DefaultCode { get; set; }
        public int Order { get; set; }
        public Guid? Key { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_MRCGs")]
        public virtual Archive_TD Archive_TD { get; set; }
        [InverseProperty("MRCG")]
        public virtual ICollection<Archive_MRCGClassGroup> Archive_MRCGClassGroups { get; set; }
    }
}
