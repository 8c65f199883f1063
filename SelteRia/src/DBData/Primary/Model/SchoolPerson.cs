/*
 * Links a School to a Person through the ID pair marked as key. With no [Table] attribute, the
 * table name comes from EF Core convention.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;
[Index("PersonID", Name = "IX_SchoolPeople_PersonID")]
[Index("RecycledBy", Name = "IX_SchoolPeople_RecycledBy")]
public partial class SchoolPerson
{
    [Key]
    public int SchoolID { get; set; }

    /// <summary>
    /// PersonID also has its own index, IX_SchoolPeople_PersonID, so queries that filter by person
    /// alone can use it. RecycledBy is indexed separately.
    /// </summary>
    [Key]
    public int PersonID { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("PersonID")]
    [InverseProperty("SchoolPeople")]
    public virtual Person Person { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("SchoolPeople")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("SchoolPeople")]
    public virtual School School { get; set; }
}
