#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// Subject within a WP_Group.
/// </summary>
[Table("WP_GroupSubject")]
public class WP_GroupSubject
{
    /// <summary>
    /// Unique identity value for each Group Subject.
    /// </summary>
    [Key]
    public long ID { get; set; }

    /// <summary>
    /// Foreign key to the WP_File to which this Subject/Subgroup </br>contribute.
    /// </summary>
    public int WP_FileID { get; set; }

    /// <summary>
    /// Foreign key to the WP_Group to which this Subgroup </br>belongs.
    /// </summary>
    public long WP_GroupID { get; set; }

    /// <summary>
    /// Nullable, so a group entry does not have to point at a subject. Code that reads WP_Subject
    /// must allow for null.
    /// </summary>
    public long? WP_SubjectID { get; set; }

    /// <summary>
    /// Nullable, unlike the non-nullable Subgrid on WP_Class and WP_Line.
    /// </summary>
    public int? Subgrid { get; set; }

    /// <summary>
    /// Stored as a non-nullable bit, so every entry is either mandatory or not.
    /// </summary>
    public bool Mandatory { get; set; }

    /// <summary>
    /// Subject is locked and cannot be unchecked.
    /// </summary>
    public bool Locked { get; set; }

    /// <summary>
    /// Stored as a non-nullable bit next to Multi and Locked.
    /// </summary>
    public bool YesNo { get; set; }

    /// <summary>
    /// Multiple choices (Parent selects a </br>subset of options, </br>the child then </br>selects one).
    /// </summary>
    public bool Multi { get; set; }

    /// <summary>
    /// Limit the number of options to be selected.
    /// </summary>
    public int? MultiMode { get; set; }

    /// <summary>
    /// Subject Group Prompt
    /// </summary>
    [StringLength(1000)]
    public string Prompt { get; set; }

    /// <summary>
    /// Concatenate options, Format = [Preference | Reserve] <unspecified>.
    /// </summary>
    public string Options { get; set; }

    /// <summary>
    /// Sort position of the entry. Nothing in this model makes the value unique within a group.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Record created on
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Record created by
    /// </summary>
    public int CreatedBy { get; set; }

    /// <summary>
    /// Record edited on
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    /// <summary>
    /// Record edited by
    /// </summary>
    public int EditedBy { get; set; }

    /// <summary>
    /// Record deleted on
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    /// <summary>
    /// Record deleted by
    /// </summary>
    public int? RecycledBy { get; set; }

    /// <summary>
    /// Required audit link, because CreatedBy is non-nullable.
    /// </summary>
    [ForeignKey("CreatedBy")]
    [InverseProperty("WP_GroupSubjectCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    /// <summary>
    /// Required audit link, because EditedBy is non-nullable.
    /// </summary>
    [ForeignKey("EditedBy")]
    [InverseProperty("WP_GroupSubjectEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    /// <summary>
    /// Optional link. It is null while the entry is not deleted.
    /// </summary>
    [ForeignKey("RecycledBy")]
    [InverseProperty("WP_GroupSubjectRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    /// <summary>
    /// WP_FileID is stored here as well as on the group, and nothing in this model checks that the
    /// two match.
    /// </summary>
    [ForeignKey("WP_FileID")]
    [InverseProperty("WP_GroupSubjects")]
    public virtual WP_File WP_File { get; set; }

    /// <summary>
    /// Required link, because WP_GroupID is non-nullable.
    /// </summary>
    [ForeignKey("WP_GroupID")]
    [InverseProperty("WP_GroupSubjects")]
    public virtual WP_Group WP_Group { get; set; }

    /// <summary>
    /// Optional link, because WP_SubjectID is nullable.
    /// </summary>
    [ForeignKey("WP_SubjectID")]
    [InverseProperty("WP_GroupSubjects")]
    public virtual WP_Subject WP_Subject { get; set; }

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_GroupSubject")]
    public virtual ICollection<WP_Preference> WP_Preferences { get; set; } = new HashSet<WP_Preference>();
}
