/*
 * Maps the PersonNumber table, where each row joins one Person to one Number and both ID columns
 * are marked [Key]. The indexes on PersonID and RecycledBy support lookups by person and by
 * recycling user.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("PersonNumber")]
    [Index("PersonID", Name = "IX_PersonNumber_PersonID")]
    [Index("RecycledBy", Name = "IX_PersonNumber_RecycledBy")]
    public partial class PersonNumber
    {
        [Key]
        public int PersonID { get; set; }
        [Key]
        public int NumberID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// This navigation is required; null! only quiets the compiler until EF Core loads or
        /// attaches the Number.
        /// </summary>
        [ForeignKey("NumberID")]
        [InverseProperty("PersonNumbers")]
        public virtual Number Number { get; set; } = null!;
        [ForeignKey("PersonID")]
        [InverseProperty("PersonNumbers")]
        public virtual Person Person { get; set; } = null!;
        [ForeignKey("RecycledBy")]
        [InverseProperty("PersonNumbers")]
        public virtual User? RecycledByNavigation { get; set; }
    }
}
