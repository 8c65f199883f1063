/*
 * A property-only record of decimal statistics for the teacher identified by TeacherCode. It
 * includes ten indexed pairs of Count and Uncount values and four nullable figures. It has no
 * behaviour; whatever fills it sets every value.
 */
namespace SelteRia.DBData.Primary.Model.Model
{
    public class ReplacementStats
    {
        public string TeacherCode { get; set; }

        /// <summary>
        /// Non-nullable decimals default to 0 when not set.
        /// </summary>
        public decimal TotalLoad { get; set; }
        public decimal InLieu { get; set; }
        public decimal UsedInLieu { get; set; }

        public decimal UCyAlloc { get; set; }
        public decimal UCy { get; set; }
        public decimal UR { get; set; }

        public decimal C { get; set; }
        public decimal U { get; set; }
        public decimal CU { get; set; }

        /// <summary>
        /// Twenty properties form ten pairs indexed 0 through 9: DayNCount followed later by the
        /// matching DayNUncount.
        /// </summary>
        public decimal Day0Count { get; set; }
        public decimal Day1Count { get; set; }
        public decimal Day2Count { get; set; }
        public decimal Day3Count { get; set; }
        public decimal Day4Count { get; set; }
        public decimal Day5Count { get; set; }
        public decimal Day6Count { get; set; }
        public decimal Day7Count { get; set; }
        public decimal Day8Count { get; set; }
        public decimal Day9Count { get; set; }
        public decimal Day0Uncount { get; set; }
        public decimal Day1Uncount { get; set; }
        public decimal Day2Uncount { get; set; }
        public decimal Day3Uncount { get; set; }
        public decimal Day4Uncount { get; set; }
        public decimal Day5Uncount { get; set; }
        public decimal Day6Uncount { get; set; }
        public decimal Day7Uncount { get; set; }
        public decimal Day8Uncount { get; set; }
        public decimal Day9Uncount { get; set; }

        public decimal TC { get; set; }
        public decimal TU { get; set; }
        /// <summary>
        /// These four are nullable, so a missing figure stays null and can be told apart from a
        /// real 0.
        /// </summary>
        public decimal? CL { get; set; }
        public decimal? OL { get; set; }
        public decimal? PreviousUCy { get; set; }
        public decimal? NextUCy { get; set; }

    }
}
