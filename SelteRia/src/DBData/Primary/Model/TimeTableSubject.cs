/*
 * Maps a Subject to a required RefId string in the SIF schema's TimeTableSubject table; it shares
 * Subject's key, so each Subject has at most one row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("TimeTableSubject", Schema = "SIF")]
    public class TimeTableSubject
    {
        [Key]
        public int SubjectID { get; set; }
        [Required]
        [StringLength(200)]
        public string RefId { get; set; }
        [ForeignKey("SubjectID")]
        [InverseProperty("TimeTableSubject")]
        public virtual Subject Subject { get; set; }

    }
}
