/*
 * Join entity pairing one LISSConfig with one LISSConsumption. Both ids carry [Key], so the pair
 * identifies a row, and Active holds the switch for that pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("LISSConsumptionsConfig")]
public class LISSConsumptionsConfig
{
    [Key]
    public int LISSConfigID { get; set; }

    [Key]
    public int LISSConsumptionID { get; set; }

    /// <summary>
    /// [Required] makes EF map a non-null column despite the nullable type, so null cannot be
    /// saved.
    /// </summary>
    [Required]
    public bool? Active { get; set; }

    [ForeignKey("LISSConfigID")]
    [InverseProperty("LISSConsumptionsConfigs")]
    public virtual LISSConfig LISSConfig { get; set; }

    [ForeignKey("LISSConsumptionID")]
    [InverseProperty("LISSConsumptionsConfigs")]
    public virtual LISSConsumption LISSConsumption { get; set; }
}
