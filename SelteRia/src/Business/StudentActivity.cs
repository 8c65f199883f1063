using System.Collections.Generic;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;

namespace SelteRia.Business
{
    /// <summary>
    /// Groups one activity and day with its timeframes, students and teachers. The lists start
    /// empty rather than null, so callers can add to them without checks, while Activity and
    /// ActivityDay may be null.
    /// </summary>
    public class StudentActivity
    {
        /// <summary>
        /// The activity the detail belongs to
        /// </summary>
        public DO_CalendarActivity? Activity { get; set; }
        /// <summary>
        /// The activity day the detail belongs to
        /// </summary>
        public DO_CalendarActivityDay? ActivityDay { get; set; }
        /// <summary>
        /// The timeframes that apply for this grouping of Students AND Tests AND Teachers
        /// </summary>
        public IList<Archive_Timeframe> Timeframes { get; set; } = new List<Archive_Timeframe>();
        /// <summary>
        /// The students that take the specified tests
        /// </summary>
        public IList<Archive_Student> Students { get; set; } = new List<Archive_Student>();
        /// <summary>
        /// The teachers that belong to this grouping
        /// </summary>
        public IList<TeacherDetail> Teachers { get; set; } = new List<TeacherDetail>();
    }
}
