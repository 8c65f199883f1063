/*
 * Links one School to one Address. SchoolID and AddressID are both foreign keys and both carry
 * [Key], so the pair identifies the row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;
[Table("SchoolAddress")]
[Index("RecycledBy", Name = "IX_SchoolAddress_RecycledBy")]
public partial class SchoolAddress
{
    [Key]
    public int SchoolID { get; set; }

    [Key]
    public int AddressID { get; set; }

    /// <summary>
    /// These recycle columns belong to the link itself, not to the school or the address, so they
    /// can be set per pairing. RecycledBy references User and has its own index.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("AddressID")]
    [InverseProperty("SchoolAddresses")]
    public virtual Address Address { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("SchoolAddresses")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("SchoolAddresses")]
    public virtual School School { get; set; }
}
