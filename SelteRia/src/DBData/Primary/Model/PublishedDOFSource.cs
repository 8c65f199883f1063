/*
 * Maps the PublishedDOFSource table, which pairs two DOF rows, one in the Source role and one in
 * the Published role. Because both ends point at DOF, InverseProperty names a separate DOF
 * collection for each role.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("PublishedDOFSource")]
    public partial class PublishedDOFSource
    {
        [Key]
        public int SourceID { get; set; }
        [Key]
        public int PublishedID { get; set; }

        [ForeignKey("PublishedID")]
        [InverseProperty("PublishedDOFSourcePublisheds")]
        public virtual DOF Published { get; set; } = null!;
        [ForeignKey("SourceID")]
        [InverseProperty("PublishedDOFSourceSources")]
        public virtual DOF Source { get; set; } = null!;
    }
}
