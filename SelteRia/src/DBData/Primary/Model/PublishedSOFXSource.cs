/*
 * Maps the PublishedSOFXSource table, where each row pairs a Source SOFX with a Published SOFX by
 * their IDs. Both navigations target SOFX, so each InverseProperty names its own collection to
 * keep the two relationships apart.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("PublishedSOFXSource")]
    public partial class PublishedSOFXSource
    {
        [Key]
        public int SourceID { get; set; }
        [Key]
        public int PublishedID { get; set; }

        [ForeignKey("PublishedID")]
        [InverseProperty("PublishedSOFXSourcePublisheds")]
        public virtual SOFX Published { get; set; } = null!;
        [ForeignKey("SourceID")]
        [InverseProperty("PublishedSOFXSourceSources")]
        public virtual SOFX Source { get; set; } = null!;
    }
}
