/*
 * Maps an EXPORT_File row with its type codes, timestamps, storage string and optional school. It
 * lists the bundles that include it through EXPORT_BundleFile join rows.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("EXPORT_File")]
public class EXPORT_File
{
    public EXPORT_File()
    {
        EXPORT_BundleFiles = new HashSet<EXPORT_BundleFile>();
    }
        
    [Key]
    public Guid Id { get; set; }

    public int Type { get; set; }

    public int? SubType { get; set; }

    /// <summary>
    /// This is a nullable SQL Server datetime, which rounds to about 3 ms and cannot hold dates
    /// before 1753.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? Date { get; set; }

    public long FileId { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Unlike the non-null CreatedOn, this stays null until a value is set.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? CompletedOn { get; set; }

    public string AzureURL { get; set; }
        
    public int? SchoolID { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("EXPORT_Files")]
    public virtual School SchoolNavigation { get; set; }

    [InverseProperty("ExportFile")]
    public virtual ICollection<EXPORT_BundleFile> EXPORT_BundleFiles { get; set; }
}
