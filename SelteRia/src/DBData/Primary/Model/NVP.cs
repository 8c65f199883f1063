/*
 * Stores a string Value of up to 1000 characters under a Name for each school. SchoolID plus Name
 * form the key, so a school holds at most one Value per Name.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("NVP")]
    public class NVP
    {
        [Key]
        public int SchoolID { get; set; }
        [Key]
        [StringLength(50)]
        public string Name { get; set; } = null!;
        [Required]
        [StringLength(1000)]
        public string Value { get; set; } = null!;
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
    }
}
