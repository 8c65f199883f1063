/*
 * Maps a named date range that belongs to a TermDates row and can sit under a parent range,
 * forming a tree through Parent and Children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Table("TermDateRange")]
    public class TermDateRange
    {
        public TermDateRange()
        {
           
        }

        [Key]
        public int ID { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; } = null!;
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// No foreign-key property is declared for this link or for Parent, so EF Core keeps those
        /// keys as shadow properties. JsonIgnore on both stops serialisation from climbing back up
        /// the tree.
        /// </summary>
        [JsonIgnore]
        [InverseProperty("Ranges")]
        public virtual TermDates ParentTermDates { get; set; }

        [JsonIgnore]
        [InverseProperty("Children")]
        public virtual TermDateRange Parent { get; set; }
        /// <summary>
        /// The empty constructor doesn't create this collection, so it is null on a new instance
        /// until EF Core or the caller sets it.
        /// </summary>
        [InverseProperty("Parent")]
        public virtual ICollection<TermDateRange> Children { get; set; }
    }
}
