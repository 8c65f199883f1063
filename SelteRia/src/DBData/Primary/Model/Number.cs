/*
 * Stores a phone number with an integer Type and audit columns, keyed by ID. Person and school
 * rows link to it through PersonNumber and SchoolNumber join entities, so one number can be
 * shared. User appears three times, as creator, editor and recycler, and RecycledBy is indexed.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace SelteRia.DBData.Primary.Model
{
    [Table("Number")]
    [Index(nameof(RecycledBy), Name = "IX_Number_RecycledBy")]
    public class Number
    {
        /// <summary>
        /// Both link collections start empty, so a new number can be linked to people or schools
        /// before it is saved.
        /// </summary>
        public Number()
        {
            PersonNumbers = new HashSet<PersonNumber>();
            SchoolNumbers = new HashSet<SchoolNumber>();
        }

        [Key]
        public int ID { get; set; }
        [Required]
        [StringLength(255)]
        public string PhoneNumber { get; set; }
        public int Type { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// InverseProperty picks the matching collection on User, which has three separate
        /// relations to Number.
        /// </summary>
        [ForeignKey("CreatedBy")]
        [InverseProperty("NumberCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("NumberEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("NumberRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        [InverseProperty("Number")]
        public virtual ICollection<PersonNumber> PersonNumbers { get; set; }
        [InverseProperty("Number")]
        public virtual ICollection<SchoolNumber> SchoolNumbers { get; set; }
    }
}
