/*
 * Maps the ST_YearLevel table: a Code and an Order for a year level within one ST_File, with audit
 * columns, plus the ST_Subject rows that point back to it through ST_Subjects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("ST_YearLevel")]
public class ST_YearLevel
{
    [Key]
    public long ID { get; set; }

    [Required]
    [StringLength(255)]
    public string Code { get; set; } = null!;

    public int Order { get; set; }

    public int ST_FileID { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("ST_FileID")]
    [InverseProperty("ST_YearLevels")]
    public virtual ST_File ST_File { get; set; } = null!;

    [InverseProperty("ST_YearLevel")]
    public virtual ICollection<ST_Subject> ST_Subjects { get; set; } = new HashSet<ST_Subject>();
}
