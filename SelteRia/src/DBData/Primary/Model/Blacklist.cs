/*
 * Maps the Blacklist table: an integer ID and a required word of up to 200 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Blacklist")]
    public partial class Blacklist
    {
        [Key]
        public int ID { get; set; }
        [Required]
        [StringLength(200)]
        public string Word { get; set; } = null!;
    }
}
