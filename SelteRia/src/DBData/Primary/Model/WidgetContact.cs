/*
 * Maps one contact entry on a widget: a Type string of up to 255 characters and a PersonID, with
 * audit and recycle fields; WidgetID and RecycledBy are each indexed.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Index("RecycledBy", Name = "IX_WidgetContacts_RecycledBy")]
    [Index("WidgetID", Name = "IX_WidgetContacts_WidgetID")]
    public class WidgetContact
    {
        [Key]
        public int ID { get; set; }
        [Required]
        [JsonIgnore]
        public int WidgetID { get; set; }
        [Required]
        [StringLength(255)]
        public string Type { get; set; }
        [Required]
        public int PersonID { get; set; }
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
        /// Ignoring WidgetID and Widget in JSON keeps a serialized widget from looping back to
        /// itself through its Contacts, and clients see only ID, Type and PersonID.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("WidgetID")]
        [InverseProperty("Contacts")]
        public virtual Widget Widget { get; set; }
    }
}
