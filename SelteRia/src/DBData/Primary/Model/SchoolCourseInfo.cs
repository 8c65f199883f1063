/*
 * Holds a required RefId of up to 200 characters for one SOFX row in the SIF schema. SOFID is both
 * the key and the foreign key, so each SOFX has at most one such row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("SchoolCourseInfo", Schema = "SIF")]
public partial class SchoolCourseInfo
{
    [Key]
    public int SOFID { get; set; }

    [Required]
    [StringLength(200)]
    public string RefId { get; set; }

    [ForeignKey("SOFID")]
    [InverseProperty("SchoolCourseInfo")]
    public virtual SOFX SOF { get; set; }
}
