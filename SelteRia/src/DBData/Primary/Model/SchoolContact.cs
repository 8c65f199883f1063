/*
 * Links a School to a Person who acts as its contact. ContactID is the foreign key to Person, and
 * the pair of IDs is marked as the key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;
[Table("SchoolContact")]
[Index("RecycledBy", Name = "IX_SchoolContact_RecycledBy")]
public partial class SchoolContact
{
    [Key]
    public int SchoolID { get; set; }

    [Key]
    public int ContactID { get; set; }

    public int? Type { get; set; }

    /// <summary>
    /// RecycledOn and RecycledBy are nullable and apply to this link alone. RecycledBy references
    /// User and is indexed as IX_SchoolContact_RecycledBy.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("ContactID")]
    [InverseProperty("SchoolContacts")]
    public virtual Person Contact { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("SchoolContacts")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("SchoolContacts")]
    public virtual School School { get; set; }
}
