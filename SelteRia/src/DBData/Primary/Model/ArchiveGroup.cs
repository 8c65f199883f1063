/*
 * Maps one archive-group row for Entity Framework Core: a required school, an optional campus and
 * term dates, and the users who created, edited and recycled it. Each int foreign key sits beside
 * a navigation named in its ForeignKey attribute. Each InverseProperty string names the matching
 * collection on the other type, so the archived timetables and calendars that point back at a
 * group fill its two collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// A school's group of archived timetables, optionally tied to a campus and a set of term
    /// dates; daily organiser calendars are built on one.
    /// </summary>
    public class ArchiveGroup
    {
        [Key]
        public int ID { get; set; }
        public int SchoolID { get; set; }
        /// <summary>
        /// Nullable, so a group may have no campus; TermDatesID is optional in the same way.
        /// </summary>
        public int? CampusID { get; set; }
        public int? TermDatesID { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        /// <summary>
        /// Mapped to the SQL datetime column type, as are EditedOn and RecycledOn.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("SchoolID")]
        [InverseProperty("ArchiveGroups")]
        public virtual School School { get; set; }
        [ForeignKey("CampusID")]
        [InverseProperty("ArchivGroups")]
        public virtual Campus Campus { get; set; }
        [ForeignKey("TermDatesID")]
        [InverseProperty("ArchivGroups")]
        public virtual TermDates TermDates { get; set; }
        [ForeignKey("CreatedBy")]
        [InverseProperty("ArchiveGroupCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("ArchiveGroupEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("ArchiveGroupRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        /// <summary>
        /// Both collections start as empty sets, so a new group's collections are never null before
        /// anything is added.
        /// </summary>
        [InverseProperty("ArchiveGroup")]
        public virtual ICollection<Archive_TD> Archive_TDs { get; set; } = new HashSet<Archive_TD>();
        [InverseProperty("ArchiveGroup")]
        public virtual ICollection<DO_Calendar> DO_Calendars { get; set; } = new HashSet<DO_Calendar>();
    }
}
