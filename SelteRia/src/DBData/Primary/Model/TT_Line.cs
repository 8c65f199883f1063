/*
 * Maps a row of the TT_Line table: a numbered, named line inside one timetable file, with subgrid
 * and tag values, an optional GUID and audit columns. It belongs to one TT_File through TT_FileID
 * and is the parent of TT_ClassLine rows, which link back through their TT_Line navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_Line")]
    public class TT_Line
    {
        /// <summary>
        /// The TT_ClassLines set starts empty so class links can be added before the line is saved.
        /// </summary>
        public TT_Line()
        {
            TT_ClassLines = new HashSet<TT_ClassLine>();
        }

        [Key]
        public long ID { get; set; }
        /// <summary>
        /// Non-nullable int matching TT_File.ID, so every line must belong to a file.
        /// </summary>
        public int TT_FileID { get; set; }
        public int Number { get; set; }
        [Required]
        [StringLength(200)]
        public string Name { get; set; }
        public int Subgrid { get; set; }
        public int Tag { get; set; }
        /// <summary>
        /// Nullable, unlike TT_File.Key, so a line may be stored without a GUID.
        /// </summary>
        public Guid? Key { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("CreatedBy")]
        [InverseProperty("TT_LineCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("TT_LineEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("TT_LineRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey("TT_FileID")]
        [InverseProperty("TT_Lines")]
        public virtual TT_File TT_File { get; set; }
        [InverseProperty("TT_Line")]
        public virtual ICollection<TT_ClassLine> TT_ClassLines { get; set; }
    }
}
