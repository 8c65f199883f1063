/*
 * Maps the RecycledSOFXSourceFolder table, linking one SOFX row to one Folder through two integer
 * IDs that carry [Key] and also serve as foreign keys.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary.Model;

[Table("RecycledSOFXSourceFolder")]
public partial class RecycledSOFXSourceFolder
{
    [Key]
    public int SOFXID { get; set; }

    [Key]
    public int FolderID { get; set; }

    [ForeignKey("FolderID")]
    [InverseProperty("RecycledSOFXSourceFolders")]
    public virtual Folder Folder { get; set; }

    /// <summary>
    /// SOFX is filled from SOFXID, and Folder from FolderID; each names a RecycledSOFXSourceFolders
    /// collection on its own type.
    /// </summary>
    [ForeignKey("SOFXID")]
    [InverseProperty("RecycledSOFXSourceFolders")]
    public virtual SOFX SOFX { get; set; }
}
