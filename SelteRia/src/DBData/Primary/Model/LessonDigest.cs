using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// One weekly lesson digest to send to a person, with its send attempts. The columns are those
    /// Initialise creates for the LessonDigests table.
    /// </summary>
    [Table("LessonDigests")]
    public class LessonDigest
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ID { get; set; }
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        public int SchoolID { get; set; }
        public int PersonID { get; set; }
        [Column(TypeName = "date")]
        public DateTime WeekStart { get; set; }
        [Column(TypeName = "date")]
        public DateTime WeekEnd { get; set; }
        public int SendAttempts { get; set; }
        public DateTime? SentTime { get; set; }
        public bool ToSend { get; set; }
    }
}
