/*
 * Maps a subject's entry in one SO_File: subgrid count, class size limit, two flags, an ordering
 * number, and stamps for creation, editing and recycling. The unique index on SO_FileID plus
 * SubjectID lets a subject appear at most once per file, so inserting SubjectID 12 twice for file
 * 7 is rejected by the database. Audit columns and their User navigations are JsonIgnore, so JSON
 * output carries the planning fields, Key, Subject and Options.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("SO_Subject")]
[Index("SO_FileID", Name = "IX_SO_Subject_File")]
[Index("SO_FileID", "SubjectID", Name = "IX_SO_Subject_FileSubject", IsUnique = true)]
public class SO_Subject
{
    [Key]
    public long ID { get; set; }

    public int SO_FileID { get; set; }

    public int SubjectID { get; set; }

    public int NoOfSubgrids { get; set; }

    public int MaxClassSize { get; set; }

    public bool CorrespondingLines { get; set; }

    public bool SameStudents { get; set; }

    public int OrderNo { get; set; }

    /// <summary>
    /// Key is a plain mapped Guid column with no index and no JsonIgnore, so it appears in
    /// serialized output.
    /// </summary>
    public Guid Key {
        get;
        set; }

    [Newtonsoft.Json.JsonIgnore]
    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public int CreatedBy { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public int EditedBy { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public int? RecycledBy { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    [ForeignKey("CreatedBy")]
    [InverseProperty("SO_SubjectCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    [ForeignKey("EditedBy")]
    [InverseProperty("SO_SubjectEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    [ForeignKey("RecycledBy")]
    [InverseProperty("SO_SubjectRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    [ForeignKey("SO_FileID")]
    [InverseProperty("Subjects")]
    public virtual SO_File SO_File { get; set; }

    /// <summary>
    /// The null! initializer only silences nullable warnings; the reference stays null until EF
    /// Core loads or fixes up the Subject.
    /// </summary>
    [ForeignKey("SubjectID")]
    [InverseProperty("SO_Subjects")]
    public virtual Subject Subject { get; set; } = null!;

    /// <summary>
    /// Unlike the other collections in these models, Options has no initializer, so it is null on a
    /// newly constructed object until EF Core fills it or code assigns one.
    /// </summary>
    [InverseProperty("Subject")]
    public virtual ICollection<SO_Option> Options { get; set; }
}
