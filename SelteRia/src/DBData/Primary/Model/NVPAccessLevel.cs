/*
 * Maps a Name, the primary key of up to 50 characters, to two integers, Area and Scope, in the
 * NVPAccessLevel table.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("NVPAccessLevel")]
    public class NVPAccessLevel
    {
        [Key]
        [StringLength(50)]
        public string Name { get; set; }
        public int Area { get; set; }
        public int Scope { get; set; }
    }
}
