#nullable disable
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// List of subjects applicable for each constraint in a booking WP_File.
/// </summary>
[Table("WP_ConstraintSubject")]
[Index("WP_ConstraintID", Name = "IX_WP_ConstraintSubject_Constraint")]
[Index("WP_SubjectID", Name = "IX_WP_ConstraintSubject_Subject")]
public class WP_ConstraintSubject
{
    /// <summary>
    /// Foreign key to the WP_Constraint for which this subject is applicable.
    /// </summary>
    [Key]
    public long WP_ConstraintID { get; set; }

    /// <summary>
    /// Foreign key to the WP_Subject which applies to the </br>associated WP_Constraint.
    /// </summary>
    [Key]
    public long WP_SubjectID { get; set; }

    /// <summary>
    /// This row is identified by the pair of Constraint and Subject. The same pair can't appear
    /// twice.
    /// </summary>
    [ForeignKey("WP_ConstraintID")]
    [InverseProperty("WP_ConstraintSubjects")]
    public virtual WP_Constraint WP_Constraint { get; set; }

    /// <summary>
    /// The Subject side of the pair. IX_WP_ConstraintSubject_Subject covers finding every
    /// constraint that uses a given subject.
    /// </summary>
    [ForeignKey("WP_SubjectID")]
    [InverseProperty("WP_ConstraintSubjects")]
    public virtual WP_Subject WP_Subject { get; set; }
}
