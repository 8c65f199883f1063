/*
 * Maps a year level within a timetable file to TT_YearLevel, with a code of up to 15 characters,
 * an Order and a Guid Key, plus created, edited and recycled audit links to User. Its
 * TT_RollClasses collection holds the roll classes whose TT_YearLevel navigation points back at
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// No index is declared here, so unlike TT_Subject or TT_Teacher this class does not keep any value
/// unique per file.
/// </summary>
[Table("TT_YearLevel")]
public class TT_YearLevel
{
    /// <summary>
    /// TT_RollClasses starts empty so roll classes can be added before the year level is saved.
    /// </summary>
    public TT_YearLevel()
    {
        TT_RollClasses = new HashSet<TT_RollClass>();
    }

    [Key]
    public long ID { get; set; }

    public int TT_FileID { get; set; }

    [Required]
    [StringLength(15)]
    public string Code { get; set; } = null!;

    public int Order { get; set; }

    /// <summary>
    /// Key is a non-nullable Guid here, unlike the optional Key on the yard duty entities, so every
    /// row must carry a value.
    /// </summary>
    public Guid Key { get; set; }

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
    [InverseProperty("TT_YearLevelCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [ForeignKey("EditedBy")]
    [InverseProperty("TT_YearLevelEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    [ForeignKey("RecycledBy")]
    [InverseProperty("TT_YearLevelRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("TT_FileID")]
    [InverseProperty("TT_YearLevels")]
    public virtual TT_File TT_File { get; set; } = null!;

    [InverseProperty("TT_YearLevel")]
    public virtual ICollection<TT_RollClass> TT_RollClasses { get; set; }
}
