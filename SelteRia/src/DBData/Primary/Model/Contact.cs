/*
 * Records that one Person holds another as a contact, with optional recycle details.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("Contact")]
    [Index(nameof(RecycledBy), Name = "IX_Contact_RecycledBy")]
    public partial class Contact
    {
        /// <summary>
        /// OwnerID and ContactID together form the key, so an owner lists a given contact only
        /// once. The class-level Index adds IX_Contact_RecycledBy on RecycledBy.
        /// </summary>
        [Key]
        public int OwnerID { get; set; }
        [Key]
        public int ContactID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// Both keys point at Person, so InverseProperty separates them: the contact side fills
        /// ContactOwners and the owner side fills Contacts.
        /// </summary>
        [ForeignKey("ContactID")]
        [InverseProperty("ContactOwners")]
        public virtual Person Person { get; set; }
        [ForeignKey("OwnerID")]
        [InverseProperty("Contacts")]
        public virtual Person Owner { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("Contacts")]
        public virtual User RecycledByNavigation { get; set; }
    }
}
