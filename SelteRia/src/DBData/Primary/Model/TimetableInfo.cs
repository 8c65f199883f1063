/*
 * Maps a SIF-schema row that stores a required RefId for one Archive_TD.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("TimetableInfo", Schema = "SIF")]
    public class TimetableInfo
    {
        /// <summary>
        /// TimetableID is both the primary key and the foreign key, so each Archive_TD can have at
        /// most one row here.
        /// </summary>
        [Key]
        public int TimetableID { get; set; }
        [Required]
        [StringLength(200)]
        public string RefId { get; set; } = null!;

        [ForeignKey("TimetableID")]
        [InverseProperty("TimetableInfo")]
        public virtual Archive_TD Timetable { get; set; } = null!;
    }
}
