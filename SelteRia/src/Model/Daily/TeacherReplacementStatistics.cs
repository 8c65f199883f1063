/*
 * Serializable per-teacher set of replacement statistics keyed by TeacherID. It holds priority and
 * total load, in-lieu values, several short-named decimals, ten fixed day slots for counts and ten
 * for uncounts, and an emergency flag. It has no logic. Compared with TeacherSummary it lacks
 * UsedUCy, the names, Order, Eligible and TimeframeDetails, so copying from this type into a
 * summary leaves those unset.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class TeacherReplacementStatistics
    {
        [DataMember]
        public int TeacherID { get; set; }

        [DataMember]
        public decimal Priority { get; set; }

        [DataMember]
        public decimal TotalLoad { get; set; }

        [DataMember]
        public decimal InLieu { get; set; }

        [DataMember]
        public decimal UsedInLieu { get; set; }

        [DataMember]
        public decimal UCy { get; set; }

        [DataMember]
        public decimal UR { get; set; }

        [DataMember]
        public decimal C { get; set; }

        [DataMember]
        public decimal U { get; set; }

        [DataMember]
        public decimal CU { get; set; }

        /// <summary>
        /// The ten slots are separate properties rather than a collection. Code that fills or reads
        /// them must name each slot, and a day past Day10 has nowhere to go.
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
        /// Same ten-slot layout as the counts. The name uses a capital C in UnCount, which matters
        /// when matching members by name.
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
        /// CL and OL are nullable, so an unset value serializes as null, while the other decimals
        /// default to 0.
        /// </summary>
        [DataMember]
        public decimal? CL { get; set; }

        [DataMember]
        public decimal? OL { get; set; }

        [DataMember]
        public bool IsEmergency { get; set; }
    }
}
