/*
 * Bundles the load and usage figures shown for a replacement teacher as a flat set of decimal
 * values. Ten fixed day slots hold counted totals and ten more hold uncounted totals. It has no
 * logic, so each figure is whatever the code that builds it assigns.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class ReplacementTeacherStats
    {
        [DataMember]
        public decimal TotalLoad { get; set; }
        [DataMember]
        public decimal InLieu { get; set; }
        [DataMember]
        public decimal UsedInLieu { get; set; }
        [DataMember]
        public decimal UCy { get; set; }
        [DataMember]
        public decimal UsedUCy { get; set; }
        [DataMember]
        public decimal UR { get; set; }

        [DataMember]
        public decimal C { get; set; }
        [DataMember]
        public decimal U { get; set; }
        [DataMember]
        public decimal CU { get; set; }

        /// <summary>
        /// Days are fixed slots one to ten rather than a collection, so figures for more than ten
        /// days cannot be held here. Unused slots keep their default of zero. Decimal allows
        /// fractional counts such as 0.5.
        /// </summary>
        [DataMember]
        public decimal Day1Count { get; set; }
        [DataMember]
        public decimal Day2Count { get; set; }
        [DataMember]
        public decimal Day3Count { get; set; }
        [DataMember]
        public decimal Day4Count { get; set; }
        [DataMember]
        public decimal Day5Count { get; set; }
        [DataMember]
        public decimal Day6Count { get; set; }
        [DataMember]
        public decimal Day7Count { get; set; }
        [DataMember]
        public decimal Day8Count { get; set; }
        [DataMember]
        public decimal Day9Count { get; set; }
        [DataMember]
        public decimal Day10Count { get; set; }

        /// <summary>
        /// The UnCount slots mirror the Count slots day for day, with the same ten-slot limit.
        /// </summary>
        [DataMember]
        public decimal Day1UnCount { get; set; }
        [DataMember]
        public decimal Day2UnCount { get; set; }
        [DataMember]
        public decimal Day3UnCount { get; set; }
        [DataMember]
        public decimal Day4UnCount { get; set; }
        [DataMember]
        public decimal Day5UnCount { get; set; }
        [DataMember]
        public decimal Day6UnCount { get; set; }
        [DataMember]
        public decimal Day7UnCount { get; set; }
        [DataMember]
        public decimal Day8UnCount { get; set; }
        [DataMember]
        public decimal Day9UnCount { get; set; }
        [DataMember]
        public decimal Day10UnCount { get; set; }

        [DataMember]
        public decimal TC { get; set; }
        /// <summary>
        /// These four are nullable, so an absent value serialises as null rather than as the zero
        /// the non-nullable figures above would show.
        /// </summary>
        [DataMember]
        public decimal? CL { get; set; }
        [DataMember]
        public decimal? OL { get; set; }
        [DataMember]
        public decimal? PreviousUCy { get; set; }
        [DataMember]
        public decimal? NextUCy { get; set; }
    }
}
