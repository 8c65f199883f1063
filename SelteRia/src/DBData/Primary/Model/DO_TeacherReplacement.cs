using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// Note: A teacher replacement is the replacement for a teacher absence. It can be just a replacement, or the actual teacher being absent.
/// </summary>
[Index("DuplicateTeacherReplacementID", Name = "IX_DO_TeacherReplacements_DuplicateTeacherReplacementID")]
[Index("Obsolete", Name = "IX_DO_TeacherReplacements_Obsolete")]
[Index("ReplacementTeacherCode", Name = "IX_DO_TeacherReplacements_ReplacementTeacheCode")]
[Index("TeacherAbsenceID", Name = "IX_DO_TeacherReplacements_TeacherAbsenceID")]
public class DO_TeacherReplacement
{
    [Key]
    public int Id { get; set; }

    public int TeacherAbsenceID { get; set; }

    /// <summary>
    /// Self-reference: points at another replacement this row duplicates, and that row lists this
    /// one in InverseDuplicateTeacherReplacement.
    /// </summary>
    public int? DuplicateTeacherReplacementID { get; set; }

    /// <summary>
    /// Optional label that groups financial effect of this replacement with other replacements.
    /// </summary>
    [StringLength(255)]
    public string GroupRowID { get; set; }

    /// <summary>
    /// Some replacements occur for Yard Duty Swap, which are not associated with a specific class, just a specific yard duty area.
    /// </summary>
    [StringLength(255)]
    public string YardDutyAreaCode { get; set; }

    /// <summary>
    /// Required and indexed, so every replacement names a teacher code, and lookups by teacher use
    /// the index.
    /// </summary>
    [Required]
    [StringLength(255)]
    public string ReplacementTeacherCode { get; set; }

    /// <summary>
    /// True if the replacement is for Supervision, and the class does not require supervision.
    /// </summary>
    public bool NotRequired { get; set; }

    /// <summary>
    /// This is the teaching load of the class in fractional hours.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal Load { get; set; }

    /// <summary>
    /// A second load value kept beside Load, so the starting figure survives after Load is changed.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal InitialLoad { get; set; }

    /// <summary>
    /// Count is financial effect of the replacement on the teacher in arbitrary currency.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal Count { get; set; }

    /// <summary>
    /// Nullable beside the non-nullable Count, so null can mean no edited count was entered,
    /// distinct from an edited count of zero.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal? CountEdit { get; set; }

    /// <summary>
    /// Uncount is the amount of the replacement that has already been paid in arbitrary currency.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal Uncount { get; set; }

    /// <summary>
    /// Edited is true if the teacher has been edited, and therefore not set by Replacements Logic. Entire group must be edited for this property to be set.
    /// </summary>
    public bool Editted { get; set; }

    /// <summary>
    /// Non-nullable, so rows with no in-lieu amount store 0.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal InLieu { get; set; }

    /// <summary>
    /// Obsolete is set to true when a teacher absence is recalculated, to prepare insertion of new replacements.
    /// </summary>
    public bool Obsolete { get; set; }

    /// <summary>
    /// Notes is a summary of the replacement in display form. Currently refreshed on request.
    /// </summary>
    [Required]
    public string Notes { get; set; }

    /// <summary>
    /// Held as a 64-bit long, so it can carry up to 64 bits, one per timeframe if used as a bit
    /// set.
    /// </summary>
    public long TimeframeIndexes { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    /// <summary>
    /// RecycledOn and RecycledBy are null while the replacement is live.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("DO_TeacherReplacementCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("DuplicateTeacherReplacementID")]
    [InverseProperty("InverseDuplicateTeacherReplacement")]
    public virtual DO_TeacherReplacement DuplicateTeacherReplacement { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("DO_TeacherReplacementEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("DO_TeacherReplacementRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("TeacherAbsenceID")]
    [InverseProperty("DO_TeacherReplacements")]
    public virtual DO_TeacherAbsence TeacherAbsence { get; set; }

    /// <summary>
    /// Initialised to an empty set so code can add to or enumerate it on a new entity without a
    /// null check.
    /// </summary>
    [InverseProperty("DuplicateTeacherReplacement")]
    public virtual ICollection<DO_TeacherReplacement> InverseDuplicateTeacherReplacement { get; set; } = new HashSet<DO_TeacherReplacement>();

    /// <summary>
    /// When this row represents an offer for this replacement to another teacher, this contains info about that offer.
    /// </summary>
    public virtual ICollection<DO_TeacherReplacementOffer> ReplacementOffers { get; set; } = new HashSet<DO_TeacherReplacementOffer>();

}
