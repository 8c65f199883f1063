/*
 * Maps the PublishedTDFXSourceFolder table, linking a TDFX to a Folder, with TDFXID and FolderID
 * both marked [Key]. The foreign keys are non-nullable, so both relationships are required and
 * must name existing rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("PublishedTDFXSourceFolder")]
    public partial class PublishedTDFXSourceFolder
    {
        [Key]
        public int TDFXID { get; set; }
        [Key]
        public int FolderID { get; set; }

        [ForeignKey("FolderID")]
        [InverseProperty("PublishedTDFXSourceFolders")]
        public virtual Folder Folder { get; set; } = null!;
        [ForeignKey("TDFXID")]
        [InverseProperty("PublishedTDFXSourceFolders")]
        public virtual TDFX TDFX { get; set; } = null!;
    }
}
