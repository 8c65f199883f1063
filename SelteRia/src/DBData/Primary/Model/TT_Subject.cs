/*
 * Maps one subject as it appears in a timetable file to a row of the TT_Subject table for Entity
 * Framework Core. The row links the file, the underlying Subject record and the users who created,
 * edited and recycled it. Its TT_Classes and TT_SubjectFaculties collections are filled from rows
 * in those tables whose foreign key points back at this row's long ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("TT_Subject")]
[Index("TT_FileID", Name = "IX_TT_Subject_File")]
[Index("TT_FileID", "SubjectID", Name = "IX_TT_Subject_FileSubject", IsUnique = true)]
public class TT_Subject
{
    /// <summary>
    /// Both collections start as empty sets, so code can add children to a new entity before it is
    /// saved without checking for null.
    /// </summary>
    public TT_Subject()
    {
        TT_Classes = new HashSet<TT_Class>();
        TT_SubjectFaculties = new HashSet<TT_SubjectFaculty>();
    }

    [Key]
    public long ID { get; set; }

    public int TT_FileID { get; set; }

    public int SubjectID { get; set; }

    public bool Core { get; set; }

    public int Instances { get; set; }

    public int AutoInstances { get; set; }

    public int Balance1 { get; set; }

    public int Balance2 { get; set; }

    public int CodeGenScheme { get; set; }

    public bool IsUnscheduled { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    /// <summary>
    /// Three navigations here point at User, so InverseProperty names the matching collection on
    /// User for each one; without it EF Core could not pair them by convention.
    /// </summary>
    [ForeignKey("CreatedBy")]
    [InverseProperty("TT_SubjectCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [ForeignKey("EditedBy")]
    [InverseProperty("TT_SubjectEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    [ForeignKey("RecycledBy")]
    [InverseProperty("TT_SubjectRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("SubjectID")]
    [InverseProperty("TT_Subjects")]
    public virtual Subject Subject { get; set; } = null!;

    [ForeignKey("TT_FileID")]
    [InverseProperty("TT_Subjects")]
    public virtual TT_File TT_File { get; set; } = null!;

    [InverseProperty("TT_Subject")]
    public virtual ICollection<TT_Class> TT_Classes { get; set; }

    [InverseProperty("TT_Subject")]
    public virtual ICollection<TT_SubjectFaculty> TT_SubjectFaculties { get; set; }
}
