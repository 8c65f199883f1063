/*
 * Maps TimetableStructure rows. Each row is a code with a year and a start and end date, attached
 * to one LISSConsumption.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// Keyed by code and consumption. It sits in the default schema, not SIF.
    /// </summary>
    [Table("TimetableStructure")]
    [PrimaryKey(nameof(Code), nameof(ConsumptionID))]
    public class TimetableStructure
    {
        /// <summary>
        /// Code is the first part of the composite key, so it can't be null, and a code may repeat
        /// only under different ConsumptionID values.
        /// </summary>
        [Required]
        [StringLength(20)]
        public string Code { get; set; } = null!;
        public int Year { get; set; }
        /// <summary>
        /// These dates have no datetime column-type override, unlike the stamps in the other
        /// tables, so they use the provider's default date-time mapping.
        /// </summary>
        [Required]
        public DateTime StartDate { get; set; }
        [Required]
        public DateTime EndDate { get; set; }
        public int ConsumptionID { get; set; }

        /// <summary>
        /// No InverseProperty is given here, so EF Core matches this navigation to LISSConsumption
        /// by convention.
        /// </summary>
        [ForeignKey("ConsumptionID")]
        public virtual LISSConsumption Consumption { get; set; } = null!;
    }
}
