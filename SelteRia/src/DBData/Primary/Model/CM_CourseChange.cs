/*
 * Records one course change for a student in a School: the subject and class code, its order and
 * change type, and when and by which User it was made. Each row has its own Guid Id, while BatchID
 * is not a key, so many rows can share one.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("CM_CourseChange")]
    public partial class CM_CourseChange
    {
        [Key]
        public Guid Id { get; set; }
        public Guid BatchID { get; set; }
        public int SchoolID { get; set; }
        /// <summary>
        /// This is a plain column; no navigation or ForeignKey on this type ties it to a file row.
        /// </summary>
        public int WP_FileID { get; set; }
        [Required]
        [StringLength(50)]
        public string StudentCode { get; set; }
        [Required]
        [StringLength(100)]
        public string SubjectCode { get; set; }
        [Required]
        [StringLength(120)]
        public string ClassCode { get; set; }
        public short Order { get; set; }
        public short ChangeType { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime ChangeDate { get; set; }
        public int ChangeBy { get; set; }

        [ForeignKey("ChangeBy")]
        [InverseProperty("CM_CourseChanges")]
        public virtual User ChangeByNavigation { get; set; }
        [ForeignKey("SchoolID")]
        [InverseProperty("CM_CourseChanges")]
        public virtual School School { get; set; }
    }
}
