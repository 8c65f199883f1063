/*
 * Maps the PublishedDOFSourceFolder table, linking a DOF to a Folder. DOFID and FolderID are both
 * marked [Key], so each pair appears once, and the navigations match PublishedDOFSourceFolders on
 * DOF and on Folder.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("PublishedDOFSourceFolder")]
    public partial class PublishedDOFSourceFolder
    {
        [Key]
        public int DOFID { get; set; }
        [Key]
        public int FolderID { get; set; }

        [ForeignKey("DOFID")]
        [InverseProperty("PublishedDOFSourceFolders")]
        public virtual DOF DOF { get; set; } = null!;
        [ForeignKey("FolderID")]
        [InverseProperty("PublishedDOFSourceFolders")]
        public virtual Folder Folder { get; set; } = null!;
    }
}
