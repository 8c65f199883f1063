/*
 * Links a CM_File to a file name and its Lines text, with an optional WP_File.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("CM_FileWPFile")]
    public partial class CM_FileWPFile
    {
        /// <summary>
        /// CM_FileID and FileName are key parts together, so one CM_File can list a given FileName
        /// only once.
        /// </summary>
        [Key]
        public int CM_FileID { get; set; }
        public int? WP_FileID { get; set; }
        [Key]
        [StringLength(300)]
        public string FileName { get; set; }
        [Required]
        [StringLength(300)]
        public string Lines { get; set; }

        [ForeignKey("CM_FileID")]
        [InverseProperty("CM_FileWPFiles")]
        public virtual CM_File CM_File { get; set; }
        [ForeignKey("WP_FileID")]
        [InverseProperty("CM_FileWPFiles")]
        public virtual WP_File WP_File { get; set; }
    }
}
