/*
 * Maps the PersonAddress table. Each row links one Person to one Address, and the pair of ID
 * columns, both marked [Key], identifies the row. RecycledOn and RecycledBy record who recycled
 * the link and when.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("PersonAddress")]
    [Index("PersonID", Name = "IX_PersonAddress_PersonID")]
    [Index("RecycledBy", Name = "IX_PersonAddress_RecycledBy")]
    public partial class PersonAddress
    {
        [Key]
        public int PersonID { get; set; }
        [Key]
        public int AddressID { get; set; }
        /// <summary>
        /// Stored as SQL datetime, and null when no recycle has been recorded for the link.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("AddressID")]
        [InverseProperty("PersonAddresses")]
        public virtual Address Address { get; set; } = null!;
        [ForeignKey("PersonID")]
        [InverseProperty("PersonAddresses")]
        public virtual Person Person { get; set; } = null!;
        [ForeignKey("RecycledBy")]
        [InverseProperty("PersonAddresses")]
        public virtual User? RecycledByNavigation { get; set; }
    }
}
