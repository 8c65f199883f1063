/*
 * Maps the single banner of one dashboard: a required token, style and colour of up to 255
 * characters each, and an Enabled flag. Nullable annotations are off here, and Dashboard is
 * excluded from JSON so serializing a banner cannot loop back through Dashboard.Banner.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    public partial class DashboardBanner
    {
        [Key]
        public int ID { get; set; }
        [Required]
        public int DashboardID { get; set; }
        [Required]
        [StringLength(255)]
        public string Token { get; set; }
        [Required]
        [StringLength(255)]
        public string Style { get; set; }
        [Required]
        [StringLength(255)]
        public string Colour { get; set; }
        public bool Enabled { get; set; }

        [JsonIgnore]
        [ForeignKey(nameof(DashboardID))]
        [InverseProperty("Banner")]
        public virtual Dashboard Dashboard { get; set; }
    }
}
