/*
 * Links a School to a Faculty through two foreign keys, both marked as key. There is no [Table]
 * attribute, so the table name follows EF Core convention.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;
public partial class SchoolFaculty
{
    [Key]
    public int SchoolID { get; set; }

    [Key]
    public int FacultyID { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("SchoolFaculties")]
    public virtual School School { get; set; }

    [ForeignKey("FacultyID")]
    [InverseProperty("SchoolFaculties")]
    public virtual Faculty Faculty { get; set; }
}
