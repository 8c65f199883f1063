/*
 * Serializable summary row for one teacher. It holds identity and names, Order and Eligible,
 * priority and load, the in-lieu and short-named statistics, ten day slots each for counts and
 * uncounts, an emergency flag, and the teacher's TimeframeDetails. Its members cover everything in
 * TeacherReplacementStatistics and TeacherStats plus names, Order, Eligible and timeframe details.
 * Code that fills it from one of those types must supply what that type lacks, such as UsedUCy
 * when starting from TeacherReplacementStatistics.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class TeacherSummary
    {
        [DataMember]
        public int TeacherID { get; set; }

        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public bool Eligible { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string MiddleName { get; set; }

        [DataMember]
        public string LastName { get; set; }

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
        /// Day slots are fixed at ten named properties, so a loop over days must map day 1 to
        /// Day1Count through day 10 to Day10Count by hand.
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
        /// Mirrors the count slots one for one. Each uncount property pairs with the count property
        /// of the same day number.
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
        /// CL and OL are nullable, so an unset value serializes as null rather than 0.
        /// </summary>
        [DataMember]
        public decimal? CL { get; set; }

        [DataMember]
        public decimal? OL { get; set; }

        [DataMember]
        public bool IsEmergency { get; set; }

        /// <summary>
        /// One TeacherTimeframeDetailItem per entry, null unless set. As an IEnumerable it may hold
        /// a deferred query, which then reruns on each enumeration.
        /// </summary>
        [DataMember]
        public IEnumerable<TeacherTimeframeDetailItem> TimeframeDetails { get; set; }
    }
}
