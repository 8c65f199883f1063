/*
 * Joins one Archive_MRCG to one Archive_ClassGroup per row, naming both navigations so each side's
 * Archive_MRCGClassGroups collection sees the row.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Index("ClassGroupID", Name = "IX_Archive_MRCGCLassGroups_GroupID")]
    public class Archive_MRCGClassGroup
    {
        /// <summary>
        /// Both IDs carry [Key], marking the pair as the row's identity.
        /// </summary>
        [Key]
        public int MRCGID { get; set; }
        [Key]
        public int ClassGroupID { get; set; }

        [ForeignKey("ClassGroupID")]
        [InverseProperty("Archive_MRCGClassGroups")]
        public virtual Archive_ClassGroup ClassGroup { get; set; }
        [ForeignKey("MRCGID")]
        [InverseProperty("Archive_MRCGClassGroups")]
        public virtual Archive_MRCG MRCG { get; set; }
    }
}
