/*
 * Maps SIF.StudentSchoolEnrollment with the same shared-key pattern: StudentID is key and foreign
 * key, so each Student has at most one enrollment RefId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("StudentSchoolEnrollment", Schema = "SIF")]
public class StudentSchoolEnrollment
{
    [Key]
    public int StudentID { get; set; }

    [Required]
    [StringLength(200)]
    public string RefId { get; set; }

    [ForeignKey("StudentID")]
    [InverseProperty("StudentSchoolEnrollment")]
    public virtual Student Student { get; set; }
}
