/*
 * Maps an attachment kept with an email template: a file name and MIME type of up to 200
 * characters each, and the whole content as a required byte array in the row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("EmailTemplateAttachment")]
public class EmailTemplateAttachment
{
    [Key]
    public int Id { get; set; }

    public int EmailTemplateId { get; set; }

    [Required]
    [StringLength(200)]
    public string Name { get; set; }

    [Required]
    [StringLength(200)]
    public string Mime { get; set; }

    [Required]
    public byte[] Data { get; set; }

    [ForeignKey("EmailTemplateId")]
    [InverseProperty("EmailTemplateAttachments")]
    public virtual EmailTemplate EmailTemplate { get; set; }
}
