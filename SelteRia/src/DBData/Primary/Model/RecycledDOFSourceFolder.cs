/*
 * Maps the RecycledDOFSourceFolder table, linking one DOF to one Folder with DOFID and FolderID
 * both marked [Key]. It has the same shape as PublishedDOFSourceFolder but uses its own table and
 * inverse collections.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("RecycledDOFSourceFolder")]
    public partial class RecycledDOFSourceFolder
    {
        [Key]
        public int DOFID { get; set; }
        [Key]
        public int FolderID { get; set; }

        [ForeignKey("DOFID")]
        [InverseProperty("RecycledDOFSourceFolders")]
        public virtual DOF DOF { get; set; } = null!;
        [ForeignKey("FolderID")]
        [InverseProperty("RecycledDOFSourceFolders")]
        public virtual Folder Folder { get; set; } = null!;
    }
}
