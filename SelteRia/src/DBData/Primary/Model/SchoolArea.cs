/*
 * Links one School to one Area through the SchoolID and AreaID foreign keys, both marked as key.
 * With no [Table] attribute, EF Core names the table by convention.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;
public partial class SchoolArea
{
    [Key]
    public int SchoolID { get; set; }

    [Key]
    public int AreaID { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("SchoolAreas")]
    public virtual School School { get; set; }

    [ForeignKey("AreaID")]
    [InverseProperty("SchoolAreas")]
    public virtual Area Area { get; set; }
}
