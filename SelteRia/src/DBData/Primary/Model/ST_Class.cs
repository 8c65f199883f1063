/*
 * Maps one class instance of an ST_Subject inside an ST_File, with its code, name, subgrid and
 * audit stamps, plus the constraint and teacher link rows that point to it. The unique index on
 * file, subject and InstanceNo means a second class of the same subject in the same file needs
 * another InstanceNo, for example 1 and then 2.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("ST_Class")]
[Index("ST_FileID", Name = "IX_ST_Class_File")]
[Index("ST_FileID", "ST_SubjectID", "InstanceNo", Name = "IX_ST_Class_FileSubject", IsUnique = true)]
[Index("ST_SubjectID", "InstanceNo", Name = "IX_Subject_Instance")]
public class ST_Class
{
    [Key]
    public int ID { get; set; }

    public int ST_FileID { get; set; }

    public int ST_SubjectID { get; set; }

    public int Subgrid { get; set; }

    public int InstanceNo { get; set; }

    [Required]
    [StringLength(100)]
    public string Code { get; set; }

    [Required]
    [StringLength(200)]
    public string Name { get; set; }

    /// <summary>
    /// Required on a bool? maps Generated and GeneratedSubgrid to NOT NULL columns, so saving null
    /// is refused even though the CLR type allows it.
    /// </summary>
    [Required]
    public bool? Generated { get; set; }

    [Required]
    public bool? GeneratedSubgrid { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    /// <summary>
    /// RecycledOn and RecycledBy are the only nullable audit pair; the creation and edit stamps
    /// must be set on every row.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("ST_ClassCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("ST_ClassEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("ST_ClassRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("ST_FileID")]
    [InverseProperty("ST_Classes")]
    public virtual ST_File ST_File { get; set; }

    [ForeignKey("ST_SubjectID")]
    [InverseProperty("ST_Classes")]
    public virtual ST_Subject ST_Subject { get; set; }

    /// <summary>
    /// Both link collections start as empty HashSets, so links can be added to a new class before
    /// EF Core loads anything.
    /// </summary>
    [InverseProperty("ST_Class")]
    public virtual ICollection<ST_ConstraintClass> ST_ConstraintClasses { get; set; } = new HashSet<ST_ConstraintClass>();

    [InverseProperty("ST_Class")]
    public virtual ICollection<ST_TeacherClass> ST_TeacherClasses { get; set; } = new HashSet<ST_TeacherClass>();
}
