/*
 * Maps the PersonEmailAddress table, linking one Person to one EmailAddress. PersonID and
 * EmailAddressID are both marked [Key], so each person-address pair is one row. The optional
 * RecycledBy user and RecycledOn time record a recycle of the link.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("PersonEmailAddress")]
    [Index("PersonID", Name = "IX_PersonEmailAddress_PersonID")]
    [Index("RecycledBy", Name = "IX_PersonEmailAddress_RecycledBy")]
    public partial class PersonEmailAddress
    {
        [Key]
        public int PersonID { get; set; }
        [Key]
        public int EmailAddressID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("EmailAddressID")]
        [InverseProperty("PersonEmailAddresses")]
        public virtual EmailAddress EmailAddress { get; set; } = null!;
        [ForeignKey("PersonID")]
        [InverseProperty("PersonEmailAddresses")]
        public virtual Person Person { get; set; } = null!;
        /// <summary>
        /// InverseProperty ties this navigation to User.PersonEmailAddresses, the collection of
        /// links that user recycled.
        /// </summary>
        [ForeignKey("RecycledBy")]
        [InverseProperty("PersonEmailAddresses")]
        public virtual User? RecycledByNavigation { get; set; }
    }
}
