/*
 * CourseArchive adds no members to Course; only the type name differs.
 */
namespace SelteRia.Model.IOMapping
{
    public class CourseArchive : Course
    {
        public CourseArchive() : base()
        {
        }
    }
}
