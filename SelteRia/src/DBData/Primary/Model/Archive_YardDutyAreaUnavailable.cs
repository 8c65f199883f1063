/*
 * Maps archived rows that pair a teacher with a yard duty area. It has two foreign keys and
 * navigations to Archive_Teacher and Archive_YardDutyArea, and each of those lists the rows in its
 * Archive_YardDutyAreaUnavailables collection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Index("YardDutyAreaID", Name = "IX_ArchiveYardAreaUnavailable_Area")]
    public partial class Archive_YardDutyAreaUnavailable
    {
        /// <summary>
        /// Both ID properties carry [Key], so the pair of teacher and area identifies a row.
        /// </summary>
        [Key]
        public int TeacherID { get; set; }
        [Key]
        public int YardDutyAreaID { get; set; }

        [ForeignKey("TeacherID")]
        [InverseProperty("Archive_YardDutyAreaUnavailables")]
        public virtual Archive_Teacher Teacher { get; set; } = null!;
        [ForeignKey("YardDutyAreaID")]
        [InverseProperty("Archive_YardDutyAreaUnavailables")]
        public virtual Archive_YardDutyArea YardDutyArea { get; set; } = null!;
    }
}
