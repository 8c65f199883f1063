/*
 * Join entity between EXPORT_Bundle and EXPORT_File. Both ids carry [Key], so each bundle–file
 * pair is one row and the same file can appear in many bundles.
 */
using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("EXPORT_BundleFile")]
public class EXPORT_BundleFile
{
    [Key]
    public Guid ExportBundleId { get; set; }

    [Key]
    public Guid ExportFileId { get; set; }

    [ForeignKey("ExportBundleId")]
    [InverseProperty("EXPORT_BundleFiles")]
    public virtual EXPORT_Bundle ExportBundle { get; set; }

    [ForeignKey("ExportFileId")]
    [InverseProperty("EXPORT_BundleFiles")]
    public virtual EXPORT_File ExportFile { get; set; }
}
