/*
 * Maps a Class row for one instance of a subject, with subgrid and instance numbers, a code, a
 * name, two generation flags and audit data. A composite index on SubjectID and InstanceNo covers
 * lookups of a subject's instances. Every audit field, IsArchived and every navigation carry
 * JsonIgnore. Newtonsoft.Json output therefore holds only ID, SubjectID, Subgrid, InstanceNo,
 * Code, Name and the two flags.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Index("SubjectID", "InstanceNo", Name = "IX_Subject_Instance")]
    public partial class Class
    {
        [Key]
        public int ID { get; set; }
        public int SubjectID { get; set; }
        public int Subgrid { get; set; }
        public int InstanceNo { get; set; }
        [Required]
        [StringLength(100)]
        public string Code { get; set; } = null!;
        [Required]
        [StringLength(200)]
        public string Name { get; set; } = null!;
        /// <summary>
        /// The CLR type is nullable, but [Required] makes EF map a NOT NULL column and makes
        /// DataAnnotations validation reject null. A null left here is refused by the database on
        /// insert.
        /// </summary>
        [Required]
        public bool? Generated { get; set; }
        [Required]
        public bool? GeneratedSubgrid { get; set; }
        [Column(TypeName = "datetime")]
        [JsonIgnore]
        public DateTime CreatedOn { get; set; }
        [JsonIgnore]
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        [JsonIgnore]
        public DateTime EditedOn { get; set; }
        [JsonIgnore]
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        [JsonIgnore]
        public DateTime? RecycledOn { get; set; }
        [JsonIgnore]
        public int? RecycledBy { get; set; }
        [JsonIgnore]
        public bool IsArchived { get; set; }

        [JsonIgnore]
        [ForeignKey("CreatedBy")]
        [InverseProperty("ClassCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [JsonIgnore]
        [ForeignKey("EditedBy")]
        [InverseProperty("ClassEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        [JsonIgnore]
        [ForeignKey("RecycledBy")]
        [InverseProperty("ClassRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        [JsonIgnore]
        [ForeignKey("SubjectID")]
        [InverseProperty("Classes")]
        public virtual Subject Subject { get; set; } = null!;
    }
}
