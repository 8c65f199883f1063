/*
 * Maps one class-group row of an archived timetable for Entity Framework Core, keyed to its
 * timetable and to a required archived roll class. It carries period, double and quadruple counts,
 * a colour code, a decimal load and an order. Allocations, courses, unavailabilities, MRCG links
 * and timetable edits refer back to it through the collections below.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// A class group (a class in one roll class block) of an archived timetable.
    /// </summary>
    [Index("Archive_TDID", Name = "IX_Archive_ClassGroups_Archive_TDID")]
    public class Archive_ClassGroup
    {
        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        /// <summary>
        /// Not nullable, so every class group must reference an archived roll class.
        /// </summary>
        public int RollClassID { get; set; }
        [StringLength(255)]
        public string RollClassBlock { get; set; }
        public int Periods { get; set; }
        public int Doubles { get; set; }
        public int Quadruples { get; set; }
        public int ColourCode { get; set; }
        /// <summary>
        /// decimal(18, 2) keeps two decimal places of the load.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
        public decimal Load { get; set; }
        public int Order { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_ClassGroups")]
        public virtual Archive_TD Archive_TD { get; set; }
        [ForeignKey("RollClassID")]
        [InverseProperty("Archive_ClassGroups")]
        public virtual Archive_RollClass RollClass { get; set; }
        [InverseProperty("ClassGroup")]
        public virtual ICollection<Archive_Allocation> Archive_Allocations { get; set; } = new HashSet<Archive_Allocation>();
        [InverseProperty("ClassGroup")]
        public virtual ICollection<Archive_Course> Archive_Courses { get; set; } = new HashSet<Archive_Course>();
        /// <summary>
        /// This and the next collection carry no InverseProperty attribute, so EF Core finds their
        /// inverse navigation by its own conventions.
        /// </summary>
        public virtual ICollection<Archive_GroupUnavailable> Archive_GroupUnavailables { get; set; } = new HashSet<Archive_GroupUnavailable>();
        public virtual ICollection<Archive_MRCGClassGroup> Archive_MRCGClassGroups { get; set; } = new HashSet<Archive_MRCGClassGroup>();
        [InverseProperty("ClassGroup")]
        public virtual ICollection<Archive_TimetableEdit> Archive_TimetableEdits { get; set; } = new HashSet<Archive_TimetableEdit>();

        /// <summary>
        /// The key the imported file gives the row, matched on re-import.
        /// </summary>
        public Guid? ClassGroupKey { get; set; }
    }
}
