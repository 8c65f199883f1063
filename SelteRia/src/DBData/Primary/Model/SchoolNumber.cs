/*
 * Links a School to a Number record through the SchoolID and NumberID pair, both marked as key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;
[Table("SchoolNumber")]
[Index("RecycledBy", Name = "IX_SchoolNumber_RecycledBy")]
public partial class SchoolNumber
{
    [Key]
    public int SchoolID { get; set; }

    [Key]
    public int NumberID { get; set; }

    /// <summary>
    /// The recycle timestamp and RecycledBy are nullable and belong to this link only. RecycledBy
    /// references User and has its own index.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("NumberID")]
    [InverseProperty("SchoolNumbers")]
    public virtual Number Number { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("SchoolNumbers")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("SchoolNumbers")]
    public virtual School School { get; set; }
}
