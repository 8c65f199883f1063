/*
 * Maps one second-factor type for a school, keyed by school and type, with a MustUse flag and a
 * navigation to the owning School.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Authentication_SchoolSecondFactor")]
    public partial class Authentication_SchoolSecondFactor
    {
        [Key]
        public int SchoolId { get; set; }
        [Key]
        public int Type { get; set; }
        public bool MustUse { get; set; }

        [ForeignKey("SchoolId")]
        [InverseProperty("Authentication_SchoolSecondFactors")]
        public virtual School School { get; set; } = null!;
    }
}
