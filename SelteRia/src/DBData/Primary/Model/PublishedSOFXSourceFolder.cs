/*
 * Maps the PublishedSOFXSourceFolder table, a link row between one SOFX and one Folder, keyed on
 * the SOFXID and FolderID pair. Each navigation is bound by InverseProperty to
 * PublishedSOFXSourceFolders on the other type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("PublishedSOFXSourceFolder")]
    public partial class PublishedSOFXSourceFolder
    {
        [Key]
        public int SOFXID { get; set; }
        [Key]
        public int FolderID { get; set; }

        [ForeignKey("FolderID")]
        [InverseProperty("PublishedSOFXSourceFolders")]
        public virtual Folder Folder { get; set; } = null!;
        [ForeignKey("SOFXID")]
        [InverseProperty("PublishedSOFXSourceFolders")]
        public virtual SOFX SOFX { get; set; } = null!;
    }
}
