#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// The header of a Booking or Offline WP_File.
/// </summary>
[Table("WP_File")]
[Index("SchoolID", "Mode", "RecycledOn", Name = "IX_File_School_Mode")]
public class WP_File
{
    /// <summary>
    /// Unique identity value for each WP_File.
    /// </summary>
    [Key]
    public int ID { get; set; }

    /// <summary>
    /// Foreign key to the School to which this WP_File belongs.
    /// </summary>
    public int SchoolID { get; set; }

    /// <summary>
    /// Type of WP_File - Migrate or Current.
    /// </summary>
    public int Mode { get; set; }

    /// <summary>
    /// Unique WP_File name, displayed in the title of each excel sheet page.
    /// </summary>
    [Required]
    [StringLength(100)]
    public string Code { get; set; }

    /// <summary>
    /// Detail about the subject booking.
    /// </summary>
    [StringLength(300)]
    public string Name { get; set; }

    /// <summary>
    /// Concat 2 - word title for Subgrid </br>(typically 'Tutorial stream') displayed on the Schedule page.
    /// </summary>
    [Required]
    [StringLength(100)]
    public string SubgridName { get; set; }

    /// <summary>
    /// Minimum unit count eligibility cutoff applicable to </br>this WP_File.
    /// </summary>
    public int MinUnitCutoff { get; set; }

    /// <summary>
    /// Maximum unit count eligibility cutoff applicable to </br>this WP_File.
    /// </summary>
    public int MaxUnitCutoff { get; set; }

    /// <summary>
    /// Maximum number of submissions a student can make within the submisson </br>period.
    /// </summary>
    public int MaxSubmissions { get; set; }

    /// <summary>
    /// Display order of Subject - Code, SubjectNo or Name.
    /// </summary>
    public int SubjectDisplayMode { get; set; }

    /// <summary>
    /// 0 for no, 1 for Submit, 2 for submit and Complete.
    /// </summary>
    public int SignatureRequiredMode { get; set; }

    /// <summary>
    /// Allow a student to breach a subject pre-requisite constraint.
    /// </summary>
    public bool AllowPrereqBreach { get; set; }

    /// <summary>
    /// Allow a student to breach a subject master constraint.
    /// </summary>
    public bool AllowGenderBreach { get; set; }

    /// <summary>
    /// Allow a student to breach the unit count eligibility constraints.
    /// </summary>
    public bool AllowUnitCtBreach { get; set; }

    /// <summary>
    /// Allow the student to breach the group expected preference </br>count constraints.
    /// </summary>
    public bool AllowMinPrfBreach { get; set; }

    /// <summary>
    /// Display subject groupings.
    /// </summary>
    public bool EnableGrouping { get; set; }

    /// <summary>
    /// Not Used.
    /// </summary>
    public bool MaintainOrder { get; set; }

    /// <summary>
    /// Display or hide a subject groups's title on the students's screen.
    /// </summary>
    public bool DisplayGroupTitle { get; set; }

    /// <summary>
    /// Calculate total unit count for booking WP_File summary.
    /// </summary>
    public bool CalculateUnitTotal { get; set; }

    /// <summary>
    /// Display subject descriptions below each subject's title on the student's screen.
    /// </summary>
    public bool DisplayDescription { get; set; }

    /// <summary>
    /// Show or hide completed icons on the student's screen.
    /// </summary>
    public bool DisplayCompleted { get; set; }

    /// <summary>
    /// Allow or disable the loading and administration of subject values for a booking WP_File.
    /// </summary>
    public bool UseSubjectValues { get; set; }

    /// <summary>
    /// Force students to view instructions before making their subject selection.
    /// </summary>
    public bool ViewInstructions { get; set; }

    /// <summary>
    /// Enable manager overrides for children whose submission requires approval before applying to al booking WP_File.
    /// </summary>
    public bool ManagerOverride { get; set; }

    /// <summary>
    /// 0 for Inactive, 1 for Active.
    /// </summary>
    public bool Status { get; set; }

    /// <summary>
    /// If true, administrator must manually restore return... </br>access to preferences.
    /// </summary>
    public bool? ReloadPreferences { get; set; }

    /// <summary>
    /// A concatenation of labels used for various status fields </br>on the student's Manage Items page, </br>selectable by the administrator - Completed (from | for specifying label for a </br>completed subject), Incomplete, Missing, Submited, </br>View Receipt and additional label values for optional signature </br>checkbox column.
    /// </summary>
    [Required]
    public string SelectionInstructions { get; set; }

    /// <summary>
    /// Active for Booking WP_File, unused for Offline.
    /// </summary>
    [Required]
    public string AdditionalInstructions { get; set; }

    /// <summary>
    /// Revised Instructions for receipt.
    /// </summary>
    [Required]
    public string ReceiptInstructions { get; set; }

    /// <summary>
    /// The additional fees that may apply for the offline WP_File.
    /// </summary>
    [Required]
    public string OfflineInstructions { get; set; }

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
    [InverseProperty("WP_FileCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    /// <summary>
    /// Required audit link, because EditedBy is non-nullable.
    /// </summary>
    [ForeignKey("EditedBy")]
    [InverseProperty("WP_FileEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    /// <summary>
    /// Optional link. RecycledOn is also the last column of IX_File_School_Mode, so queries
    /// filtered by school and mode can separate deleted files from live ones using the index.
    /// </summary>
    [ForeignKey("RecycledBy")]
    [InverseProperty("WP_FileRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    /// <summary>
    /// Each file belongs to one School. SchoolID is the first column of IX_File_School_Mode.
    /// </summary>
    [ForeignKey("SchoolID")]
    [InverseProperty("WP_Files")]
    public virtual School School { get; set; }

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<CM_FileWPFile> CM_FileWPFiles { get; set; } = new HashSet<CM_FileWPFile>();

    /// <summary>
    /// The inverse name here is "WP", not "WP_File". A change to the property name on FileLock must
    /// be matched in this attribute.
    /// </summary>
    [InverseProperty("WP")]
    public virtual ICollection<FileLock> FileLocks { get; set; } = new HashSet<FileLock>();

    /// <summary>
    /// The file owns its classes, and every WP_Class carries this file's ID.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_Class> WP_Classes { get; set; } = new HashSet<WP_Class>();

    /// <summary>
    /// Constraints are stored per file, and their subject lists hang off each WP_Constraint.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_Constraint> WP_Constraints { get; set; } = new HashSet<WP_Constraint>();

    /// <summary>
    /// Per-file user access rows, with one row for each pair of file and user.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_FileUser> WP_FileUsers { get; set; } = new HashSet<WP_FileUser>();

    /// <summary>
    /// Group subjects carry WP_FileID directly and also link through their WP_Group, so they appear
    /// in this collection as well as under each group.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_GroupSubject> WP_GroupSubjects { get; set; } = new HashSet<WP_GroupSubject>();

    /// <summary>
    /// Groups of this file. Each group's subjects are in WP_Group.WP_GroupSubjects.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_Group> WP_Groups { get; set; } = new HashSet<WP_Group>();

    /// <summary>
    /// Timetable lines of this file. Each WP_Class must refer to one of them.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_Line> WP_Lines { get; set; } = new HashSet<WP_Line>();

    /// <summary>
    /// Preferences are reachable from the file, from a group, from a group subject and from a
    /// class.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_Preference> WP_Preferences { get; set; } = new HashSet<WP_Preference>();

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_Receipt> WP_Receipts { get; set; } = new HashSet<WP_Receipt>();

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_RuleChild> WP_RuleChildren { get; set; } = new HashSet<WP_RuleChild>();

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_RuleGroup> WP_RuleGroups { get; set; } = new HashSet<WP_RuleGroup>();

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_RuleParent> WP_RuleParents { get; set; } = new HashSet<WP_RuleParent>();

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_Rule> WP_Rules { get; set; } = new HashSet<WP_Rule>();

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_StreamGroup> WP_StreamGroups { get; set; } = new HashSet<WP_StreamGroup>();

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_Stream> WP_Streams { get; set; } = new HashSet<WP_Stream>();

    /// <summary>
    /// Starts as an empty set instead of null.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_Student> WP_Students { get; set; } = new HashSet<WP_Student>();

    /// <summary>
    /// Subjects of this file, which classes, group subjects and constraint subjects refer to.
    /// </summary>
    [InverseProperty("WP_File")]
    public virtual ICollection<WP_Subject> WP_Subjects { get; set; } = new HashSet<WP_Subject>();
}
