/*
 * Maps a LISSConfig row, a named entry with a CallName and an Order value, and lists its
 * per-consumption settings held in LISSConsumptionsConfig join rows.
 */
using System.Collections.Generic;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("LISSConfig")]
public class LISSConfig
{
    public LISSConfig()
    {
        LISSConsumptionsConfigs = new HashSet<LISSConsumptionsConfig>();
    }
 
    [Key]
    public int ID { get; set; }

    [Required]
    [StringLength(100)]
    public string CallName { get; set; }

    [Required]
    [StringLength(100)]
    public string Name { get; set; }

    public int Order { get; set; }

    [InverseProperty("LISSConfig")]
    public virtual ICollection<LISSConsumptionsConfig> LISSConsumptionsConfigs { get; set; }
}
