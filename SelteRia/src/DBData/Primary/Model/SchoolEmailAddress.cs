/*
 * Links a School to an EmailAddress through the pair of IDs marked as key, giving one row per
 * pairing.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;
[Table("SchoolEmailAddress")]
[Index("RecycledBy", Name = "IX_SchoolEmailAddress_RecycledBy")]
public partial class SchoolEmailAddress
{
    [Key]
    public int SchoolID { get; set; }

    [Key]
    public int EmailAddressID { get; set; }

    /// <summary>
    /// These recycle columns are nullable and set per link. RecycledBy references User and is
    /// indexed as IX_SchoolEmailAddress_RecycledBy, so lookups by that user can use the index.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("EmailAddressID")]
    [InverseProperty("SchoolEmailAddresses")]
    public virtual EmailAddress EmailAddress { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("SchoolEmailAddresses")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("SchoolEmailAddresses")]
    public virtual School School { get; set; }
}
