/*
 * Uses the same shared-key shape in the SIF schema: TeacherID is key and foreign key, so a Teacher
 * has at most one StaffPersonal RefId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("StaffPersonal", Schema = "SIF")]
public class StaffPersonal
{
    [Key]
    public int TeacherID { get; set; }

    [Required]
    [StringLength(200)]
    public string RefId { get; set; }

    [ForeignKey("TeacherID")]
    [InverseProperty("StaffPersonal")]
    public virtual Teacher Teacher { get; set; }
}
