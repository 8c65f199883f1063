/*
 * Maps a row in the SIF schema's TeachingGroup table. It gives a required RefId to an
 * Archive_Class, an Archive_YardDutyArea, or both, since each link is optional.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("TeachingGroup", Schema = "SIF")]
    public class TeachingGroup
    {
        /// <summary>
        /// The key is a long, unlike the int ids used by the other tables in this model.
        /// </summary>
        [Key]
        public long Id { get; set; }
        public int? SchoolClassID { get; set; }
        public int? AreaId { get; set; }
        [Required]
        [StringLength(200)]
        public string RefId { get; set; } = null!;

        [ForeignKey("SchoolClassID")]
        [InverseProperty("TeachingGroup")]
        public virtual Archive_Class? SchoolClass { get; set; }
        [ForeignKey("AreaId")]
        [InverseProperty("TeachingGroup")]
        public virtual Archive_YardDutyArea? Area { get; set; }
    }
}
