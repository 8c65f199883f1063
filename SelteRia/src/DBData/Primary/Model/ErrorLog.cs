/*
 * Maps a row of SIF.ErrorLog that records an exception against one SIFConsumption: a message of at
 * most 400 characters, the full stack trace and when it happened.
 */
using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("ErrorLog", Schema = "SIF")]
public class ErrorLog
{
    [Key]
    public int Id { get; set; }

    public int ConsumptionId { get; set; }

    [Required]
    [StringLength(400)]
    public string Message { get; set; }

    [Required]
    public string StackTrace { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Date { get; set; }

    [ForeignKey("ConsumptionId")]
    [InverseProperty("ErrorLogs")]
    public virtual SIFConsumption Consumption { get; set; }
}
