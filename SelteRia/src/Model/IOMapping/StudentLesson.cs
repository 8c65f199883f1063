/*
 * Links a student Guid to an optional course Guid, together with a lesson type, class code and
 * roll class code.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class StudentLesson
    {
        public Guid StudentID { get; set; }
        public Guid? CourseID { get; set; }
        public string LessonType { get; set; }
        public string ClassCode { get; set; }
        public string RollClassCode { get; set; }
    }
}
