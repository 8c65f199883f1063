/*
 * Maps a MergeField row: a required Name of up to 200 characters, shown under a required Label of
 * up to 100, with an optional Context of up to 50.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("MergeField")]
    public class MergeField
    {
        [Key]
        public int Id { get; set; }
        [StringLength(50)]
        public string? Context { get; set; }
        [Required]
        [StringLength(200)]
        public string Name { get; set; } = null!;
        [Required]
        [StringLength(100)]
        public string Label { get; set; } = null!;
    }
}
