#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// Grouping within a booking WP_File..
/// </summary>
[Table("WP_Group")]
public class WP_Group
{
    /// <summary>
    /// Unique identity value for each Group.
    /// </summary>
    [Key]
    public long ID { get; set; }

    /// <summary>
    /// Foreign key to the WP_File to which this Group belongs.
    /// </summary>
    public int WP_FileID { get; set; }

    /// <summary>
    /// Unique WP_Group code or letter.
    /// </summary>
    [Required]
    [StringLength(100)]
    public string Code { get; set; }

    /// <summary>
    /// Group title used to group subjects in preferences.
    /// </summary>
    [StringLength(1000)]
    public string Name { get; set; }

    /// <summary>
    /// Minimum number of subjects to choose for this Group.
    /// </summary>
    public int MinPreferences { get; set; }

    /// <summary>
    /// Minimum number of reserve subjects to choose for this Group.
    /// </summary>
    public int MinReserves { get; set; }

    /// <summary>
    /// Total preferences a student is allowed to select within this Group.
    /// </summary>
    public int PreferenceTotal { get; set; }

    /// <summary>
    /// Total reserves a student is allowed to select within this Group.
    /// </summary>
    public int ReserveTotal { get; set; }

    /// <summary>
    /// Allow a student to breach a subject pre-requisite constraint.
    /// </summary>
    public bool AllowPrereqBreach { get; set; }

    /// <summary>
    /// Allow a student to breach a subject master constraint.
    /// </summary>
    public bool AllowGenderBreach { get; set; }

    /// <summary>
    /// Allow the student to breach the Minimum and Total </br>constraints
    /// </summary>
    public bool AllowMinPrfBreach { get; set; }

    /// <summary>
    /// Group-level flag stored next to the other Allow flags. The file has no column with this
    /// name.
    /// </summary>
    public bool AllowPrfncReorder { get; set; }

    /// <summary>
    /// Stored as a non-nullable bit, so every Group is either on or off.
    /// </summary>
    public bool Status { get; set; }

    /// <summary>
    /// Sort position among the groups. Nothing in this model makes the value unique within a file.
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
    [InverseProperty("WP_GroupCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    /// <summary>
    /// Required audit link, because EditedBy is non-nullable.
    /// </summary>
    [ForeignKey("EditedBy")]
    [InverseProperty("WP_GroupEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    /// <summary>
    /// Optional link. It is null while the Group is not deleted.
    /// </summary>
    [ForeignKey("RecycledBy")]
    [InverseProperty("WP_GroupRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    /// <summary>
    /// Every Group belongs to one file. This table declares no index on WP_FileID.
    /// </summary>
    [ForeignKey("WP_FileID")]
    [InverseProperty("WP_Groups")]
    public virtual WP_File WP_File { get; set; }

    /// <summary>
    /// The subjects in this group. Each row also repeats the file ID.
    /// </summary>
    [InverseProperty("WP_Group")]
    public virtual ICollection<WP_GroupSubject> WP_GroupSubjects { get; set; } = new HashSet<WP_GroupSubject>();

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_Group")]
    public virtual ICollection<WP_Preference> WP_Preferences { get; set; } = new HashSet<WP_Preference>();

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_Group")]
    public virtual ICollection<WP_RuleGroup> WP_RuleGroups { get; set; } = new HashSet<WP_RuleGroup>();

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_Group")]
    public virtual ICollection<WP_StreamGroup> WP_StreamGroups { get; set; } = new HashSet<WP_StreamGroup>();
}
