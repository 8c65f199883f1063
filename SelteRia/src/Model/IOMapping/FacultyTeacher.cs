/*
 * Links a teacher to a faculty, with optional minimum and maximum load limits.
 */
using System;

namespace SelteRia.Model.IOMapping;
public class FacultyTeacher
{
    public Guid FacultyID { get; set; }

    public Guid TeacherID { get; set; }

    public int? LoadLimitMin { get; set; }

    public int? LoadLimitMax { get; set; }
}
