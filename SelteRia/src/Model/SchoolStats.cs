/*
 * Holds counts for one school: users, teachers, students, year levels and faculties.
 */
namespace SelteRia.Model;

public class SchoolStats
{
    public int UserCount { get; set; }
    public int TeacherCount { get; set; }
    public int StudentCount { get; set; }
    public int YearLevelCount { get; set; }
    public int FacultyCount { get; set; }
}
