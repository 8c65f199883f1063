/*
 * Maps a row of the EXPORT_Bundle table: a bundle created by one user and tied to any number of
 * EXPORT_File rows through EXPORT_BundleFile join rows.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("EXPORT_Bundle")]
public class EXPORT_Bundle
{
    public EXPORT_Bundle()
    {
        // The set starts empty, so files can be added to a new bundle without a null check.
        EXPORT_BundleFiles = new HashSet<EXPORT_BundleFile>();
    }
        
    [Key]
    public Guid Id { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("EXPORT_Bundles")]
    public virtual User CreatedByNavigation { get; set; }

    [InverseProperty("ExportBundle")]
    public virtual ICollection<EXPORT_BundleFile> EXPORT_BundleFiles { get; set; }
}
