/*
 * Maps one link on a widget: a required Url of up to 500 characters, an optional UrlName of up to
 * 150, and a UrlDescription with no length set here, plus audit and recycle fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Index("RecycledBy", Name = "IX_WidgetUrl_RecycledBy")]
    [Index("WidgetID", Name = "IX_WidgetUrl_WidgetID")]
    public class WidgetUrl
    {
        [Key]
        public int ID { get; set; }
        [Required]
        [JsonIgnore]
        public int WidgetID { get; set; }
        [Required]
        [StringLength(500)]
        public string Url { get; set; }
        /// <summary>
        /// UrlName has no [Required] attribute, so it may be null.
        /// </summary>
        [StringLength(150)]
        public string UrlName { get; set; }
        public string UrlDescription { get; set; }
        [Column(TypeName = "datetime")]
        [JsonIgnore]
        public DateTime CreatedOn { get; set; }
        [JsonIgnore]
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        [JsonIgnore]
        public DateTime EditedOn { get; set; }
        [JsonIgnore]
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        [JsonIgnore]
        public DateTime? RecycledOn { get; set; }
        [JsonIgnore]
        public int? RecycledBy { get; set; }
        /// <summary>
        /// Ignoring Widget and WidgetID in JSON leaves ID, Url, UrlName and UrlDescription in the
        /// output and keeps serialization from cycling back through the parent widget.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("WidgetID")]
        [InverseProperty("Urls")]
        public virtual Widget Widget { get; set; }
    }
}
