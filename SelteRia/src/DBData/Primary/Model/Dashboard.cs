/*
 * Maps a dashboard owned by one school, with at most one banner and a set of widgets. The
 * constructor starts Widgets as an empty set, and School is left out of Newtonsoft.Json output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Index(nameof(SchoolID), Name = "IX_Dashboard_SchoolID")]
    public partial class Dashboard
    {
        public Dashboard()
        {
            Widgets = new HashSet<Widget>();
        }

        [Key]
        public int ID { get; set; }
        [Required]
        public int SchoolID { get; set; }

        [JsonIgnore]
        [ForeignKey(nameof(SchoolID))]
        [InverseProperty("Dashboards")]
        public virtual School School { get; set; }
        /// <summary>
        /// Banner is a single reference rather than a collection, so the link is one-to-one, with
        /// the foreign key DashboardID on DashboardBanner.
        /// </summary>
        [InverseProperty(nameof(DashboardBanner.Dashboard))]
        public virtual DashboardBanner Banner { get; set; }
        [InverseProperty(nameof(Widget.Dashboard))]
        public virtual ICollection<Widget> Widgets { get; set; }
    }
}
