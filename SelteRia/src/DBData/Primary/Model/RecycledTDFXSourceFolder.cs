/*
 * Maps the RecycledTDFXSourceFolder table, linking one TDFX row to one Folder through two integer
 * IDs that carry [Key] and also serve as foreign keys.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary.Model;

[Table("RecycledTDFXSourceFolder")]
public partial class RecycledTDFXSourceFolder
{
    [Key]
    public int TDFXID { get; set; }

    [Key]
    public int FolderID { get; set; }

    [ForeignKey("FolderID")]
    [InverseProperty("RecycledTDFXSourceFolders")]
    public virtual Folder Folder { get; set; }

    /// <summary>
    /// TDFX is filled from TDFXID, and Folder from FolderID; each names a RecycledTDFXSourceFolders
    /// collection on its own type.
    /// </summary>
    [ForeignKey("TDFXID")]
    [InverseProperty("RecycledTDFXSourceFolders")]
    public virtual TDFX TDFX { get; set; }
}
