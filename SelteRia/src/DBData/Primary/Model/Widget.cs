/*
 * Maps a dashboard widget of a given WidgetType, with a name, an optional description, an enabled
 * flag, audit fields, and three child lists of contacts, files and URLs. When serialized with
 * Newtonsoft.Json, only ID, Type, Name, Description, Enabled and the three child lists appear;
 * DashboardID, the audit fields and Dashboard are skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SelteRia.DBData.Primary.Model
{
    [Index("RecycledBy", Name = "IX_Widget_RecycledBy")]
    [Index("DashboardID", Name = "IX_Widget_DashboardID")]
    public class Widget
    {
        /// <summary>
        /// Child sets start empty so a new widget can be filled before saving without null checks.
        /// </summary>
        public Widget()
        {
            Contacts = new HashSet<WidgetContact>();
            Files = new HashSet<WidgetFile>();
            Urls = new HashSet<WidgetUrl>();
        }

        [Key]
        public int ID { get; set; }
        /// <summary>
        /// [Required] on an int adds nothing to nullability; a value of 0 still passes validation.
        /// </summary>
        [Required]
        [JsonIgnore]
        public int DashboardID { get; set; }
        /// <summary>
        /// StringEnumConverter writes Type as its enum member name instead of its number.
        /// </summary>
        [Required]
        [JsonConverter(typeof(StringEnumConverter))]
        public WidgetType Type { get; set; }
        [Required]
        [StringLength(50)]
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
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

        [JsonIgnore]
        [ForeignKey("DashboardID")]
        [InverseProperty("Widgets")]
        public virtual Dashboard Dashboard { get; set; }
        [InverseProperty("Widget")]
        public virtual ICollection<WidgetContact> Contacts { get; set; }
        [InverseProperty("Widget")]
        public virtual ICollection<WidgetFile> Files { get; set; }
        [InverseProperty("Widget")]
        public virtual ICollection<WidgetUrl> Urls { get; set; }
    }
}
