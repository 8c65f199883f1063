/*
 * Maps one row of the SIF-schema LISSResolutionRules table, a rule owned by a LISSConsumption row
 * through LISSConsumptionID. EF Core loads the owning row through the LISSConsumption navigation
 * below.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace SelteRia.DBData.Primary.Model
{
    [Table("LISSResolutionRules", Schema = "SIF")]
    public class LISSResolutionRule
    {
        [Key]
        public long ID { get; set; }
        public int LISSConsumptionID { get; set; }
        public int RequirementID { get; set; }
        public int? ActionID { get; set; }
        [StringLength(100)]
        public string? ActionData1 { get; set; }
        [StringLength(100)]
        public string? ActionData2 { get; set; }
        public bool? ExecuteForAll { get; set; }

        /// <summary>
        /// Pairs with the LISSResolutionRules collection on LISSConsumption. The null! initialiser
        /// leaves the property null until EF Core loads it or a caller sets it.
        /// </summary>
        [ForeignKey("LISSConsumptionID")]
        [InverseProperty("LISSResolutionRules")]
        public virtual LISSConsumption LISSConsumption { get; set; } = null!;
    }
}
