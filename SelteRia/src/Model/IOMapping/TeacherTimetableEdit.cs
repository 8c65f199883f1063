/*
 * Pairs a teacher ID with course, class group and period IDs. It holds values only, with no logic.
 */
using SelteRia.Model.Daily;

namespace SelteRia.Model.IOMapping
{
    public class TeacherTimetableEdit
    {
        public Guid CourseID { get; set; }
        public Guid ClassGroupID { get; set; }
        public Guid PeriodID { get; set; }
        public Guid TeacherID { get; set; }

       
    }
}
