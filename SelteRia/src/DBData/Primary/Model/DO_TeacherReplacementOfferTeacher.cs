using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using static SelteRia.Messaging.Types;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// Composite key of OfferID and TeacherCode, so a teacher appears at most once per offer; as with
/// any composite key, EF Core needs HasKey or [PrimaryKey] as well as the [Key] attributes.
/// </summary>
[Index("OfferID", Name = "IX_DO_TeacherReplacementOfferTeacher_OfferID")]
[Index("TeacherCode", Name = "IX_DO_TeacherReplacementOfferTeacher_TeacheCode")]
public class DO_TeacherReplacementOfferTeacher
{
    [Key]
    public int OfferID { get; set; }

    [Key]
    [Required]
    [StringLength(255)]
    public string TeacherCode { get; set; }

    /// <summary>
    /// Identifies the type of the offer, email, text, etc. Initially one type supported, but can be more in the future.
    /// </summary>
    public RecipientType Type { get; set; }

    /// <summary>
    /// Stored beside TeacherCode; the key and index use the code, not this ID.
    /// </summary>
    public int TeacherID { get; set; }

    /// <summary>
    /// ID of the text message sent after it's sent.
    /// </summary>
    public string MessageID { get; set; }

    /// <summary>
    /// Records whether a text message has been sent to teachers.
    /// </summary>
    public bool Sent { get; set; }

    /// <summary>
    /// Records whether the teacher has accepted the offer.
    /// </summary>
    public bool Accepted { get; set; }

    /// <summary>
    /// Records whether the teacher has rejected the offer.
    /// </summary>
    public bool Rejected { get; set; }

    [ForeignKey("OfferID")]
    [InverseProperty("OfferedTeachers")]
    public virtual DO_TeacherReplacementOffer TeacherReplacementOffer { get; set; }
}
