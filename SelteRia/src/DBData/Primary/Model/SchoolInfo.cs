/*
 * Holds a required RefId of up to 200 characters for one School in the SIF schema. SchoolId is
 * both the key and the foreign key, which gives a one-to-one link with School.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;
[Table("SchoolInfo", Schema = "SIF")]
public partial class SchoolInfo
{
    [Key]
    public int SchoolId { get; set; }

    [Required]
    [StringLength(200)]
    public string RefId { get; set; }

    [ForeignKey("SchoolId")]
    [InverseProperty("SchoolInfo")]
    public virtual School School { get; set; }
}
