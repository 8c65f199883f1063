/*
 * Maps a country row holding a required name of up to 255 characters and an integer code. It links
 * to the addresses and states that refer back to it, and the constructor starts both collections
 * as empty sets.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;




namespace SelteRia.DBData.Primary.Model
{
    public partial class Country
    {
        public Country()
        {
            Addresses = new HashSet<Address>();
            States = new HashSet<State>();
        }

        [Key]
        public int ID { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        public int Code { get; set; }

        [InverseProperty(nameof(Address.CountryNavigation))]
        public virtual ICollection<Address> Addresses { get; set; }
        [InverseProperty(nameof(State.Country))]
        public virtual ICollection<State> States { get; set; }
    }
}
