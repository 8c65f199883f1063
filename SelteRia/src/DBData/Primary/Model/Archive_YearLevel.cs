/*
 * Maps an archived year level owned by one Archive_TD, with a code, a sort order and an optional
 * Guid key. Its Archive_RollClasses set starts empty from the constructor and holds RollClass rows
 * whose YearLevel navigation points back here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    public partial class Archive_YearLevel
    {
        public Archive_YearLevel()
        {
            Archive_RollClasses = new HashSet<Archive_RollClass>();
        }

        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        [Required]
        [StringLength(255)]
        public string Code { get; set; } = null!;
        public int Order { get; set; }
        public Guid? Key { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_YearLevels")]
        public virtual Archive_TD Archive_TD { get; set; } = null!;
        [InverseProperty("YearLevel")]
        public virtual ICollection<Archive_RollClass>? Archive_RollClasses { get; set; }
    }
}
