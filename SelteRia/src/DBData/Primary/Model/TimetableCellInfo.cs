/*
 * Maps a SIF-schema row that gives a RefId to a timetable event, a yard duty, or both. Each link
 * is an optional foreign key, to Archive_Timetable or to Archive_YardDuty.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("TimetableCellInfo", Schema = "SIF")]
    public class TimetableCellInfo
    {
        [Key]
        public long Id { get; set; }
        /// <summary>
        /// Both keys are nullable, so these attributes also allow a row with neither link set.
        /// </summary>
        public int? ClassEventID { get; set; }
        public int? YardDutyID { get; set; }
        [Required]
        [StringLength(200)]
        public string RefId { get; set; } = null!;

        [ForeignKey("ClassEventID")]
        [InverseProperty("TimetableCellInfo")]
        public virtual Archive_Timetable? ClassEvent { get; set; }
        [ForeignKey("YardDutyID")]
        [InverseProperty("TimetableCellInfo")]
        public virtual Archive_YardDuty? YardDuty { get; set; }
    }
}
