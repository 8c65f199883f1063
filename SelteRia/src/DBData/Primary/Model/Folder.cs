/*
 * Maps a Folder row in a tree kept per school: ParentID links to the parent folder and
 * InverseParent holds the children. A folder contains DOF, SOFX and TDFX items. Published and
 * recycled source-folder rows point back at it, tying those items and recycled folders to it.
 * Boolean flags mark recycled, published and archived state, alongside created, edited and
 * recycled audit columns.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("Folder")]
[Index("Published", "Archive", Name = "IX_Folder_Published")]
[Index("RecycledBy", Name = "IX_Folder_RecycledBy")]
[Index("SchoolID", "ParentID", Name = "IX_Folder_School")]
public class Folder
{
    public Folder()
    {
        // All twelve collections start empty, so a new folder can take children and items before
        // it is saved.
        DOFs = new HashSet<DOF>();
        InverseParent = new HashSet<Folder>();
        PublishedDOFSourceFolders = new HashSet<PublishedDOFSourceFolder>();
        PublishedSOFXSourceFolders = new HashSet<PublishedSOFXSourceFolder>();
        PublishedTDFXSourceFolders = new HashSet<PublishedTDFXSourceFolder>();
        RecycledDOFSourceFolders = new HashSet<RecycledDOFSourceFolder>();
        RecycledFolderSourceFolderContainerFolders = new HashSet<RecycledFolderSourceFolder>();
        RecycledFolderSourceFolderFolders = new HashSet<RecycledFolderSourceFolder>();
        RecycledSOFXSourceFolders = new HashSet<RecycledSOFXSourceFolder>();
        RecycledTDFXSourceFolders = new HashSet<RecycledTDFXSourceFolder>();
        SOFXes = new HashSet<SOFX>();
        TDFXes = new HashSet<TDFX>();
    }
        
    [Key]
    public int ID { get; set; }

    public int SchoolID { get; set; }

    /// <summary>
    /// Null marks a root folder; otherwise it names another Folder row.
    /// </summary>
    public int? ParentID { get; set; }

    public bool Recycled { get; set; }

    public bool Published { get; set; }

    public bool Archive { get; set; }

    [Required]
    [StringLength(200)]
    public string Name { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("FolderCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("FolderEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("ParentID")]
    [InverseProperty("InverseParent")]
    public virtual Folder Parent { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("FolderRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("Folders")]
    public virtual School School { get; set; }

    [InverseProperty("Folder")]
    public virtual ICollection<DOF> DOFs { get; set; }

    /// <summary>
    /// The children of this folder; this is the other side of Parent.
    /// </summary>
    [InverseProperty("Parent")]
    public virtual ICollection<Folder> InverseParent { get; set; }

    [InverseProperty("Folder")]
    public virtual ICollection<PublishedDOFSourceFolder> PublishedDOFSourceFolders { get; set; }

    [InverseProperty("Folder")]
    public virtual ICollection<PublishedSOFXSourceFolder> PublishedSOFXSourceFolders { get; set; }

    [InverseProperty("Folder")]
    public virtual ICollection<PublishedTDFXSourceFolder> PublishedTDFXSourceFolders { get; set; }

    [InverseProperty("Folder")]
    public virtual ICollection<RecycledDOFSourceFolder> RecycledDOFSourceFolders { get; set; }

    /// <summary>
    /// RecycledFolderSourceFolder references Folder twice, as ContainerFolder and as Folder, so
    /// InverseProperty tells EF which foreign key fills each of these two collections.
    /// </summary>
    [InverseProperty("ContainerFolder")]
    public virtual ICollection<RecycledFolderSourceFolder> RecycledFolderSourceFolderContainerFolders { get; set; }

    [InverseProperty("Folder")]
    public virtual ICollection<RecycledFolderSourceFolder> RecycledFolderSourceFolderFolders { get; set; }

    [InverseProperty("Folder")]
    public virtual ICollection<RecycledSOFXSourceFolder> RecycledSOFXSourceFolders { get; set; }

    [InverseProperty("Folder")]
    public virtual ICollection<RecycledTDFXSourceFolder> RecycledTDFXSourceFolders { get; set; }

    [InverseProperty("Folder")]
    public virtual ICollection<SOFX> SOFXes { get; set; }

    [InverseProperty("Folder")]
    public virtual ICollection<TDFX> TDFXes { get; set; }
}
