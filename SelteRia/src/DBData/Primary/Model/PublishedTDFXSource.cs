/*
 * Maps the PublishedTDFXSource table, joining two TDFX rows in the Source and Published roles.
 * There are two relationships to the same type, so the distinct InverseProperty names let EF Core
 * tell them apart.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("PublishedTDFXSource")]
    public partial class PublishedTDFXSource
    {
        [Key]
        public int SourceID { get; set; }
        [Key]
        public int PublishedID { get; set; }

        [ForeignKey("PublishedID")]
        [InverseProperty("PublishedTDFXSourcePublisheds")]
        public virtual TDFX Published { get; set; } = null!;
        [ForeignKey("SourceID")]
        [InverseProperty("PublishedTDFXSourceSources")]
        public virtual TDFX Source { get; set; } = null!;
    }
}
