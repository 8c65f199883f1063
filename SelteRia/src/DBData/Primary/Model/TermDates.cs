/*
 * Maps a TermDates row that holds a Year, a CampusID and audit stamps, and owns a set of
 * TermDateRange rows. The other collections list archive groups, calendars, options files and two
 * kinds of consumption, each of which points back through its TermDates navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Table("TermDates")]
    public class TermDates
    {
        /// <summary>
        /// Every collection starts empty, so a new TermDates can be given ranges before it is
        /// saved, and loops over its collections never meet null.
        /// </summary>
        public TermDates()
        {
            Ranges = new HashSet<TermDateRange>();
            ArchivGroups = new HashSet<ArchiveGroup>();
            Organisers = new HashSet<DO_Calendar>();
            StudentOptions = new HashSet<SO_File>();
            LISSConsumptions = new HashSet<LISSConsumption>();
            SIFConsumptions = new HashSet<SIFConsumption>();
        }

        [Key]
        public int ID { get; set; }
        [Required]
        public int Year { get; set; }
        /// <summary>
        /// Every navigation is hidden from JSON. Serialised output carries the year, the campus,
        /// audit fields and Ranges.
        /// </summary>
        public int CampusID { get; set; }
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
        /// Campus and the three User references have no null! initialiser, so on an instance not
        /// loaded from the database they stay null.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("CampusID")]
        [InverseProperty("Terms")]
        public virtual Campus Campus { get; set; }

        [JsonIgnore]
        [ForeignKey("CreatedBy")]
        [InverseProperty("TermDatesCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }

        [JsonIgnore]
        [ForeignKey("EditedBy")]
        [InverseProperty("TermDatesEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }

        [JsonIgnore]
        [ForeignKey("RecycledBy")]
        [InverseProperty("TermDatesRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }

        /// <summary>
        /// This collection has no InverseProperty of its own. It pairs with
        /// TermDateRange.ParentTermDates, which names Ranges as its inverse. Each range's
        /// JsonIgnore on that back-reference keeps the nested output from looping back here.
        /// </summary>
        public virtual ICollection<TermDateRange> Ranges { get; set; }
        [JsonIgnore]
        [InverseProperty("TermDates")]
        public virtual ICollection<ArchiveGroup> ArchivGroups { get; set; }
        [JsonIgnore]
        [InverseProperty("TermDates")]
        public virtual ICollection<DO_Calendar> Organisers { get; set; }
        [JsonIgnore]
        [InverseProperty("TermDates")]
        public virtual ICollection<SO_File> StudentOptions { get; set; }
        [JsonIgnore]
        [InverseProperty("TermDates")]
        public virtual ICollection<LISSConsumption> LISSConsumptions { get; set; }
        [JsonIgnore]
        [InverseProperty("TermDates")]
        public virtual ICollection<SIFConsumption> SIFConsumptions { get; set; }
    }
}
