/*
 * Maps a CM_Composite row that belongs to a School and pairs a file name and class code with
 * Subgrid and Capacity values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("CM_Composite")]
    public partial class CM_Composite
    {
        [Key]
        public Guid CompositeId { get; set; }
        public int SchoolID { get; set; }
        /// <summary>
        /// WP_FileName and ClassCode are key parts alongside CompositeId. Their lengths, 300 and
        /// 120, equal those of CM_FileWPFile.FileName and CM_Class.Code.
        /// </summary>
        [Key]
        [StringLength(300)]
        public string WP_FileName { get; set; }
        [Key]
        [StringLength(120)]
        public string ClassCode { get; set; }
        public int Subgrid { get; set; }
        public int Capacity { get; set; }

        [ForeignKey("SchoolID")]
        [InverseProperty("CM_Composites")]
        public virtual School School { get; set; }
    }
}
