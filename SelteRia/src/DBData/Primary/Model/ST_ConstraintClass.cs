/*
 * Maps a link row that ties one ST_Constraint to one ST_Class inside an ST_File, optionally
 * narrowed to an ST_ConstraintSplit. Every index is non-unique, so nothing in this mapping stops
 * the same constraint and class pair from being stored twice. Each link carries its own creation,
 * edit and recycling stamps, separate from those of the rows it joins.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("ST_ConstraintClass")]
[Index("ST_ConstraintID", "ST_ClassID", "ST_SplitID", Name = "IX_ConstraintClass_Constraint")]
[Index("ST_SplitID", Name = "IX_ConstraintClass_Split")]
[Index("ST_ClassID", Name = "IX_Constraint_Class")]
[Index("ST_FileID", Name = "IX_ST_ConstraintClass_File")]
[Index("ST_FileID", "ST_ConstraintID", "ST_ClassID", Name = "IX_ST_ConstraintClass_FileTeacherClass")]
public class ST_ConstraintClass
{
    [Key]
    public int ID { get; set; }

    /// <summary>
    /// ST_FileID is stored separately from the constraint's and class's own file IDs; no rule in
    /// this mapping checks that the three agree.
    /// </summary>
    public int ST_FileID { get; set; }

    public int ST_ConstraintID { get; set; }

    public int ST_ClassID { get; set; }

    /// <summary>
    /// Nullable, so a link need not name a split and ST_Split is then null; a dedicated index finds
    /// links by split.
    /// </summary>
    public int? ST_SplitID { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("ST_ConstraintClassCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("ST_ConstraintClassEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("ST_ConstraintClassRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("ST_ClassID")]
    [InverseProperty("ST_ConstraintClasses")]
    public virtual ST_Class ST_Class { get; set; }

    [ForeignKey("ST_ConstraintID")]
    [InverseProperty("ST_ConstraintClasses")]
    public virtual ST_Constraint ST_Constraint { get; set; }

    [ForeignKey("ST_FileID")]
    [InverseProperty("ST_ConstraintClasses")]
    public virtual ST_File ST_File { get; set; }

    [ForeignKey("ST_SplitID")]
    [InverseProperty("ST_ConstraintClasses")]
    public virtual ST_ConstraintSplit ST_Split { get; set; }
}
