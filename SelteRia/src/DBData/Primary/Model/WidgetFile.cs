/*
 * Maps one file listed on a widget, with a stored file name and a display name of up to 500
 * characters each, an optional StorageToken Guid, and audit and recycle fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Index("RecycledBy", Name = "IX_WidgetFiles_RecycledBy")]
    [Index("WidgetID", Name = "IX_WidgetFiles_WidgetID")]
    public class WidgetFile
    {
        [Key]
        public int ID { get; set; }
        [Required]
        [JsonIgnore]
        public int WidgetID { get; set; }
        [Required]
        [StringLength(500)]
        public string FileName { get; set; }
        [Required]
        [StringLength(500)]
        public string DisplayName { get; set; }
        /// <summary>
        /// StorageToken is nullable, so a file row can exist without one.
        /// </summary>
        public Guid? StorageToken { get; set; }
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
        /// Widget and WidgetID stay out of JSON, so serialized output carries only ID, FileName,
        /// DisplayName and StorageToken and does not lead back to the parent widget.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("WidgetID")]
        [InverseProperty("Files")]
        public virtual Widget Widget { get; set; }
    }
}
