/*
 * Maps SIF.StaffAssignment, where TeacherID is both primary key and foreign key, so each Teacher
 * has at most one row holding a RefId of up to 200 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("StaffAssignment", Schema = "SIF")]
public class StaffAssignment
{
    [Key]
    public int TeacherID { get; set; }

    [Required]
    [StringLength(200)]
    public string RefId { get; set; }

    [ForeignKey("TeacherID")]
    [InverseProperty("StaffAssignment")]
    public virtual Teacher Teacher { get; set; }
}
