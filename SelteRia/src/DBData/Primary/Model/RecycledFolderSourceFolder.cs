/*
 * Maps the RecycledFolderSourceFolder table, which pairs two Folder rows, the folder itself and
 * its container folder, each reached through its own foreign key and navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary.Model;

[Table("RecycledFolderSourceFolder")]
public partial class RecycledFolderSourceFolder
{
    [Key]
    public int FolderID { get; set; }

    [Key]
    public int ContainerFolderID { get; set; }

    /// <summary>
    /// Both navigations point at Folder, so each names its own inverse collection to let EF tell
    /// the two relationships apart.
    /// </summary>
    [ForeignKey("ContainerFolderID")]
    [InverseProperty("RecycledFolderSourceFolderContainerFolders")]
    public virtual Folder ContainerFolder { get; set; }

    [ForeignKey("FolderID")]
    [InverseProperty("RecycledFolderSourceFolderFolders")]
    public virtual Folder Folder { get; set; }
}
