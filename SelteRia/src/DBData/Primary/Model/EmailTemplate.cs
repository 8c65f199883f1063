/*
 * Entity Framework Core entity for a row of the EmailTemplate table: a named template with a
 * subject and body, plus audit columns. It is owned by a client system and optionally by a school,
 * and attachments refer back to it through their EmailTemplate navigation.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("EmailTemplate")]
public class EmailTemplate
{
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Non-nullable, so every template has a client system; SchoolId below is nullable and may be
    /// left empty.
    /// </summary>
    public int ClientSystemID { get; set; }

    public int? SchoolId { get; set; }

    [Required]
    [StringLength(100)]
    public string Name { get; set; }

    [Required]
    [StringLength(200)]
    public string Subject { get; set; }

    /// <summary>
    /// [Required] with no [StringLength], so the body has no length cap, unlike Name at 100 and
    /// Subject at 200.
    /// </summary>
    [Required]
    public string Body { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("ClientSystemID")]
    [InverseProperty("EmailTemplates")]
    public virtual ClientSystem ClientSystem { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("EmailTemplateCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("EmailTemplateEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("EmailTemplateRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }
    
    [ForeignKey("SchoolId")]
    [InverseProperty("EmailTemplates")]
    public virtual School School { get; set; }

    /// <summary>
    /// Starts as an empty set so attachments can be added before the template is saved.
    /// </summary>
    [InverseProperty("EmailTemplate")]
    public virtual ICollection<EmailTemplateAttachment> EmailTemplateAttachments { get; set; } = new HashSet<EmailTemplateAttachment>();
}
