/*
 * Describes a yard duty area within a timetable file, with a short code, a name, a site number, a
 * display order and recycle fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// No Table attribute is present, so the table name comes from EF Core's conventions or the
/// context's model configuration; Key is an optional Guid and Code is limited to 15 characters.
/// </summary>
public class TT_YardDutyArea
{
    [Key]
    public long ID { get; set; }

    public int TT_FileID { get; set; }

    public Guid? Key { get; set; }

    [Required]
    [StringLength(15)]
    public string Code { get; set; } = null!;

    [Required]
    [StringLength(200)]
    public string Name { get; set; } = null!;

    public int Site { get; set; }

    public int Order { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("TT_YardDutyAreas")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("TT_FileID")]
    [InverseProperty("TT_YardDutyAreas")]
    public virtual TT_File TT_File { get; set; } = null!;
}
