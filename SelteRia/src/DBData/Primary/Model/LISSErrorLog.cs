/*
 * Maps a row of SIF.LISSErrorLog, shaped like ErrorLog but tied to a LISSConsumption: a message of
 * up to 400 characters, the full stack trace and the time it was logged, stored as datetime.
 */
using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("LISSErrorLog", Schema = "SIF")]
public class LISSErrorLog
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
    [InverseProperty("LISSErrorLogs")]
    public virtual LISSConsumption Consumption { get; set; }
}
