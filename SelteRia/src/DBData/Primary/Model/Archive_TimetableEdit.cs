/*
 * Maps one archived timetable edit. Each edit ties an archive, an archived period and an archived
 * class group to a Type, a Row number, an optional Code and an optional Key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Index("Archive_TDID", Name = "IX_Archive_TimetableEdits_ArchiveID")]
[Index("ClassGroupID", Name = "IX_Archive_TimetableEdits_ClassGroupID")]
[Index("PeriodID", Name = "IX_Archive_TimetableEdits_PeriodID")]
public class Archive_TimetableEdit
{
    [Key]
    public int ID { get; set; }

    public int Archive_TDID { get; set; }

    public int PeriodID { get; set; }

    public int ClassGroupID { get; set; }

    /// <summary>
    /// Type is NOT NULL and holds at most one character, so it must be set before saving.
    /// </summary>
    [Required]
    [StringLength(1)]
    public string Type { get; set; }

    public int Row { get; set; }

    /// <summary>
    /// Code has no Required attribute, so unlike Type it may be saved as null.
    /// </summary>
    [StringLength(255)]
    public string Code { get; set; }

    public Guid? Key { get; set; }

    [ForeignKey("Archive_TDID")]
    [InverseProperty("Archive_TimetableEdits")]
    public virtual Archive_TD Archive_TD { get; set; }

    [ForeignKey("ClassGroupID")]
    [InverseProperty("Archive_TimetableEdits")]
    public virtual Archive_ClassGroup ClassGroup { get; set; }

    [ForeignKey("PeriodID")]
    [InverseProperty("Archive_TimetableEdits")]
    public virtual Archive_Period Period { get; set; }
}
