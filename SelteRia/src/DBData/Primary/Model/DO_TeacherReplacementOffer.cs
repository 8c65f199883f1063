using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// One offer belongs to one replacement through TeacherReplacementID; the index supports finding
/// all offers for a replacement.
/// </summary>
[Index("TeacherReplacementID", Name = "IX_DO_TeacherReplacementOffer_TeacherReplacementID")]
[Index("ReplacementTeacherCode", Name = "IX_DO_TeacherReplacementOffer_ReplacementTeacheCode")]
public class DO_TeacherReplacementOffer
{
    [Key]
    public int Id { get; set; }

    public int TeacherReplacementID { get; set; }

    /// <summary>
    /// Identifies the teacher who is offering this oppotunity.
    /// </summary>
    [StringLength(255)]
    public string ReplacementTeacherCode { get; set; }

    /// <summary>
    /// No length limit, so the message maps to an unbounded string column.
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Records whether a text message has been sent to teachers.
    /// </summary>
    public bool Sent { get; set; }

    /// <summary>
    /// Records whether an offer should be withdrawn.
    /// </summary>
    public bool Withdrawn { get; set; }

    /// <summary>
    /// Record whether an offer has been completed, or abandoned. Important to know in case a replacement must be cancelled later.
    /// </summary>
    public bool Completed { get; set; }

    /// <summary>
    /// Null until the offer is accepted; a non-null value records when it was.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? AcceptedOn { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    /// <summary>
    /// One row per teacher the offer went to, keyed by the offer and teacher code.
    /// </summary>
    [InverseProperty("TeacherReplacementOffer")]
    public virtual ICollection<DO_TeacherReplacementOfferTeacher> OfferedTeachers { get; set; } = new HashSet<DO_TeacherReplacementOfferTeacher>();
}
