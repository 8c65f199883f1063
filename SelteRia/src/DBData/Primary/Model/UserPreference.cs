/*
 * Maps named preference values per user, keyed by UserID and Name together, so each user has at
 * most one value per name, with creation and edit times.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Table("UserPreference")]
    public class UserPreference
    {
        [Key]
        public int UserID { get; set; }
        [Key]
        [StringLength(50)]
        public string Name { get; set; }
        /// <summary>
        /// Value is required and capped at 1000 characters, while Name is capped at 50.
        /// </summary>
        [Required]
        [StringLength(1000)]
        public string Value { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }

        [ForeignKey("UserID")]
        [InverseProperty("UserPreferences")]
        public virtual User User { get; set; }
    }
}
